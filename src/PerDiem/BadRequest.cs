// Purpose: Results from a POST that failed

namespace PerDiem
{
    /// <summary>
    /// Holds the Message and Details strings returned by a failed POST.
    /// </summary>
    public class BadRequest
    {
        public string Message { get; set; }
        public string Details { get; set; }
    }
}
