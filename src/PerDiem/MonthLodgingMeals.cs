/*
 * Holds two string properties, Lodging and Meals, with no behavior.
 */
using Xamarin.Forms;

namespace PerDiem
{
    public class MonthLodgingMeals
    {
        public string Lodging { get; set; }
        public string Meals { get; set; }
    }
}
