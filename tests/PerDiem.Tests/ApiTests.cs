/*
 * Checks that every PerDiemAPI call, sent to a local address where no server answers, returns an
 * APIReturn with Error set and Data null.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace PerDiem.Tests
{
    /// <summary>PerDiemAPI with no server to answer: each call reports the failure in its fields.</summary>
    public class ApiTests
    {
        [Fact]
        public async Task AnUnreachableServerGivesAnErrorAndNoData()
        {
            Environment.SetEnvironmentVariable("GALVIVO_SERVER", "http://127.0.0.1:9");
            // GetLastUpdateDate and GetUSPS take no argument, so they go in as method groups; the
            // other three are wrapped in lambdas that pass the fiscal year "2026".
            foreach (var call in new Func<Task<APIReturn>>[] { PerDiemAPI.GetLastUpdateDate, () => PerDiemAPI.GetLodging("2026"), () => PerDiemAPI.GetDestinationZIPs("2026"), () => PerDiemAPI.GetMIE("2026"), PerDiemAPI.GetUSPS })
            {
                APIReturn answer = await call();
                Assert.Null(answer.Data);
                Assert.NotNull(answer.Error);
            }
        }
    }
}
