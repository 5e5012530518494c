using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// One row of usps: a ZIP code with its city, county and state, city and county in upper case.
    /// </summary>
    public class USPS
    {
        public string Zip { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string State { get; set; }
    }
}
