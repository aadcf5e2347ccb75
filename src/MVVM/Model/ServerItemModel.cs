/*
 * One VPN server from the servers endpoint: its address, DNS, WireGuard settings, coordinates,
 * tags, and region and country names. Only IsFavourited raises a change notification, so a bound
 * view follows the favourite flag but not changes to the other properties.
 */
using PelraLix.Core;
using System.Collections.Generic;

namespace PelraLix.MVVM.Model
{
    public class ServerItemModel : ViewModelBase
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string IPAddress { get; set; }
        public string DNS { get; set; }
        public string IPSec { get; set; }
        public WireGuardModel WireGuard { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Not filled in by any code shown here.
        /// </summary>
        public double Distance { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is not null when the JSON omits tags. An explicit null in
        /// the JSON still replaces it.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();
        public RegionModel Region { get; set; }
        public CountryModel Country { get; set; }

        private bool _isFavourited;
        /// <summary>
        /// HttpRequest.Favorite sends this value as the new favourite state.
        /// </summary>
        public bool IsFavourited
        {
            get { return _isFavourited; }
            set { _isFavourited = value; OnPropertyChanged("IsFavourited"); }
        }
    }

    public class WireGuardModel
    {
        public string Address { get; set; }
        public string DNS { get; set; }
        public string PrivateKey { get; set; }
        public string PublicKey { get; set; }
        public string PresharedKey { get; set; }
        public int Port { get; set; }
    }

    public class RegionModel
    {
        public string Name { get; set; }
    }

    public class CountryModel
    {
        public string Name { get; set; }
    }
}
