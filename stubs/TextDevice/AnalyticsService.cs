// Stand-in for the phone's analytics service: each event is written to standard error.
using System;
using PerDiem.Services;

namespace TextDevice
{
    public sealed class AnalyticsService : IAnalyticsService
    {
        public void LogEvent(string eventId) => Console.Error.WriteLine("EVENT " + eventId);

        public void LogEvent(string eventId, string paramName, string value) =>
            Console.Error.WriteLine("EVENT " + eventId + " " + paramName + "=" + value);
    }
}
