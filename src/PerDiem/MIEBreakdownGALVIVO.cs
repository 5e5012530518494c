using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// One row of the GALVIVO M&amp;IE table, with the feed's lower-case names. The feed's
    /// "FirstLastDay " key is trimmed before it is read into FirstLastDay.
    /// </summary>
    public class MIEBreakdownGALVIVO
    {
        public string total { get; set; }
        public string breakfast { get; set; }
        public string lunch { get; set; }
        public string dinner { get; set; }
        public string incidental { get; set; }
        public string FirstLastDay { get; set; }
    }
}
