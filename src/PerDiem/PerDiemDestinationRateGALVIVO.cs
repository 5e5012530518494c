using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// One row of the GALVIVO lodging table; DID is the destination ID. The fiscal year is not in
    /// the row, it is the year that was asked for.
    /// </summary>
    public class PerDiemDestinationRateGALVIVO
    {
        public string DID { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string County { get; set; }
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
