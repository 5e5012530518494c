namespace PerDiem.Models
{
    /// <summary>
    /// The first place the device found itself in, kept as the preferred home location.
    /// </summary>
    public class InitialLocation
    {
        public string City { get; set; }
        public string State { get; set; }
        public string County { get; set; }
    }
}
