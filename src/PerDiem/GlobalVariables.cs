/*
 * Process-wide static state: two flags starting false plus an error string.
 */
namespace PerDiem
{
    public static class GlobalVariables
    {
        public static bool calendarGranted = false;
        public static bool calendarEventAdded = false;
        public static string calendarEventError = "";
    }
}
