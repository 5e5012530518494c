/*
 * Holds a start and end DateTime as two public fields.
 */
using System;
using Xamarin.Forms;

namespace PerDiem
{
    public class DateRange
    {
        public DateTime start;
        public DateTime end;
    }
}
