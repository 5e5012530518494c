/*
 * Plain data holder for City, State and County strings.
 */
using Xamarin.Forms;

namespace PerDiem
{
    public class SearchLocation
    {
        public string City { get; set; }
        public string State { get; set; }
        public string County { get; set; }
    }
}
