/*
 * Contract for a connection that connects, disconnects and exposes the global view model.
 */
using PelraLix.MVVM.ViewModel;

namespace PelraLix.Core.OysterConnection
{
    public interface IOysterConnectionBase
    {
        public GlobalViewModel Global { get; }

        public bool Connect();

        public bool Disconnect();
    }
}
