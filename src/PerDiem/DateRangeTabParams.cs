/*
 * Pairs a DateRange with a string-keyed string dictionary, both as settable properties.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace PerDiem
{
    public class DateRangeTabParams
    {
        public DateRange Dates { get; set; }
        public Dictionary<string, string> IDsByYear { get; set; }
    }
}
