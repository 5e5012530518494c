/*
 * Plain data holder with four string properties: zip, cty, cnty, st.
 */
using Xamarin.Forms;

namespace PerDiem
{
    public class USPSGSA
    {
        public string zip { get; set; }
        public string cty { get; set; }
        public string cnty { get; set; }
        public string st { get; set; }
    }
}
