using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// One row of perdiem_destination_rate: the lodging rate of each month and the M&amp;IE
    /// (Meals) of one destination in one fiscal year. Numbers are kept as strings, as they are
    /// read from the table. CityState is not a column; the repository fills it for display.
    /// </summary>
    public class PerDiemDestinationRate
    {
        public string DestinationID { get; set; }
        public string FiscalYear { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string County { get; set; }
        public string CityState { get; set; }
        public string Meals { get; set; }
        public string Jan { get; set; }
        public string Feb { get; set; }
        public string Mar { get; set; }
        public string Apr { get; set; }
        public string May { get; set; }
        public string Jun { get; set; }
        public string Jul { get; set; }
        public string Aug { get; set; }
        public string Sep { get; set; }
        public string Oct { get; set; }
        public string Nov { get; set; }
        public string Dec { get; set; }
    }
}
