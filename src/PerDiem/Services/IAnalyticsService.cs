namespace PerDiem.Services
{
    /// <summary>
    /// The platform's analytics, registered with the DependencyService by the phone head.
    /// </summary>
    public interface IAnalyticsService
    {
        void LogEvent(string eventId);
        void LogEvent(string eventId, string paramName, string value);
    }
}
