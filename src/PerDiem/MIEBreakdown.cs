using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// One row of mie_breakdown: how a total M&amp;IE amount splits into meals and incidentals in
    /// one fiscal year, and its first and last day amount.
    /// </summary>
    public class MIEBreakdown
    {
        public string FiscalYear { get; set; }
        public string Total { get; set; }
        public string Breakfast { get; set; }
        public string Lunch { get; set; }
        public string Dinner { get; set; }
        public string Incidental { get; set; }
        public string FirstLastDay { get; set; }
    }
}
