using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// A place as the search, recents and favorites lists show it. RecentStar and RecentDelete
    /// choose which of a recents row's buttons show: the favorite star, or the delete button in
    /// edit mode.
    /// </summary>
    public class CityStateCounty
    {
        public string City { get; set; }
        public string State { get; set; }
        public string County { get; set; }
        public string CityState { get; set; }
        public string DestinationID { get; set; }
        public string Zip { get; set; }
        public bool RecentStar { get; set; }
        public bool RecentDelete { get; set; }
    }
}
