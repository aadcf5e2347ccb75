namespace PelraLix.MVVM.Model
{
    /// <summary>
    /// Where the device is, as the API locates its address (Query).
    /// </summary>
    public class LocationModel
    {
        public string Query { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
    }
}
