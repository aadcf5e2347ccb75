/*
 * Default connection: Connect and Disconnect just return true, for subclasses to call after their
 * own work.
 */
using PelraLix.MVVM.ViewModel;

namespace PelraLix.Core.OysterConnection
{
	public abstract class OysterConnectionBase : IOysterConnectionBase
	{
		public GlobalViewModel Global { get; } = GlobalViewModel.Instance;

		public virtual bool Connect()
		{
			return true;
		}

		public virtual bool Disconnect()
		{
			return true;
		}
	}
}
