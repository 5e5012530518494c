/*
 * Checks what a device does on its first and later launches, using the shared StandInPhone from
 * the "phone" collection. That object has already run one first launch and one second start, and
 * these tests read both back. Each run works in its own device home folder. The tests inspect the
 * printed screens and the SQLite file PerDiem.db that the run leaves in that folder. Two tests
 * point GALVIVO_SERVER at an unreachable or failing server, then check the alert and that the
 * stored data is unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using SQLite;
using Xunit;

namespace PerDiem.Tests
{
    [Collection("phone")]
    public class FirstLaunchTests
    {
        readonly StandInPhone phone;

        public FirstLaunchTests(StandInPhone phone) => this.phone = phone;

        /// <summary>
        /// Opens a new connection to the home's PerDiem.db for each query and disposes it, so every
        /// count sees what the last run wrote.
        /// </summary>
        static int Count(string home, string query)
        {
            using var db = new SQLiteConnection(Path.Combine(home, "PerDiem.db"));
            return db.ExecuteScalar<int>(query);
        }

        [Fact]
        public void TheFirstLaunchDownloadsTheNewYearThenTheSlidesRecordASession()
        {
            // The first launch ran screen, tap nextButton, screen, tap skipButton, screen. So
            // indexes 0, 2 and 4 hold the three screen dumps: the first intro slide, the second
            // one, and the main page reached by skipping.
            var screens = StandInPhone.Screens(phone.FirstLaunchOutput);
            Assert.Contains("Page SimpleAppIntro", screens[0]);
            Assert.Contains("Label positionLabel: 1 / 5", screens[0]);
            Assert.Contains("Label positionLabel: 2 / 5", screens[2]);
            Assert.Contains("Tabs: *Per Diem Rates* | FAQ & Resources", screens[4]);

            string year = new PerDiemRepository(Path.Combine(phone.FirstLaunchHome, "PerDiem.db")).LatestLocalFiscalYear();
            // The newest stored fiscal year is expected to be past 2026, which is the year the
            // first launch downloaded.
            Assert.True(int.Parse(year) > 2026);
            Assert.Equal(13, Count(phone.FirstLaunchHome, "select count(*) from perdiem_destination_rate where FiscalYear = " + year));
            Assert.Equal(16, Count(phone.FirstLaunchHome, "select count(*) from perdiem_destination_zip where FiscalYear = " + year));
            Assert.Equal(3, Count(phone.FirstLaunchHome, "select count(*) from mie_breakdown where FiscalYear = " + year));
            Assert.Equal(16, Count(phone.FirstLaunchHome, "select count(*) from usps"));
            Assert.Equal(1, Count(phone.FirstLaunchHome, "select count(*) from emptytable"));
            Assert.Equal(1, Count(phone.FirstLaunchHome, "select count(*) from perdiem_destination_rate where City = 'Washington' and State = 'VA' and FiscalYear = " + year));

            // The second start ran in a copy of the launched home, so the intro is expected only
            // once per device.
            Assert.DoesNotContain("SimpleAppIntro", phone.SecondStartOutput);
        }

        [Fact]
        public void AFirstLaunchWithTheServerDownEndsAfterTheAlert()
        {
            // The server unreachable, then a server that does not know the address.
            foreach (string server in new[] { "http://127.0.0.1:9", phone.Server + "/missing" })
            {
                // A new, empty home for each server, so no earlier download is present. The screen
                // command is expected never to run after the alert.
                string output = phone.Run(StandInPhone.NewHome(), "screen", new Dictionary<string, string> { ["GALVIVO_SERVER"] = server });
                Assert.Contains("ALERT Data Download Required | Your Per Diem rates weren't downloaded when connected to the internet. Launch the app at least once when online. | OK", output);
                Assert.DoesNotContain("> screen", output);
            }
        }

        [Fact]
        public void AFailedDownloadLeavesTheYearAndTheZipListAsTheyWere()
        {
            // A server that names a new fiscal year, then answers each download with an empty 500.
            var http = new HttpListener();
            // FreePort only returns a port that was free a moment ago; the listener holds it for
            // the rest of this test.
            http.Prefixes.Add("http://127.0.0.1:" + StandInPhone.FreePort() + "/");
            http.Start();
            Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    var context = await http.GetContextAsync();
                    // Only the latest-fiscal-year request succeeds, announcing 2027. Every other
                    // request gets status 500 with an empty body, and Close ends each response so
                    // the app is not left waiting.
                    if (context.Request.Url.AbsolutePath.EndsWith("/latestfy"))
                        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("[{\"FY\":\"2027\",\"Updated\":\"2026-10-01\"}]"));
                    else
                        context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            });

            string home = StandInPhone.NewHome();
            string output = phone.Run(home, "screen", new Dictionary<string, string> { ["GALVIVO_SERVER"] = http.Prefixes.Single().TrimEnd('/') });
            http.Stop();
            Assert.Contains("ALERT ERROR | Internal Server Error | OK", output);
            // The intro still appears after the error alert, so the failed download does not end
            // the first launch.
            Assert.Contains("Label positionLabel: 1 / 5", output);
            // Nothing of 2027 may be stored, and usps keeps the same 16 rows that a successful
            // launch has.
            Assert.Equal(0, Count(home, "select count(*) from perdiem_destination_rate where FiscalYear = 2027"));
            Assert.Equal(16, Count(home, "select count(*) from usps"));
        }

        [Fact]
        public void ALaterStartOnANewDayDownloadsAMissingYear()
        {
            string home = phone.CopyOfLaunchedHome();
            string year = new PerDiemRepository(Path.Combine(home, "PerDiem.db")).LatestLocalFiscalYear();
            // Deleting the latest year's rates makes that year missing. Removing the
            // DateLastPhonedHome line from preferences makes this start look like the first of a
            // new day. With both changes, a plain start is expected to download the year again and
            // restore its 13 rows.
            using (var db = new SQLiteConnection(Path.Combine(home, "PerDiem.db")))
                db.Execute("delete from perdiem_destination_rate where FiscalYear = ?", year);
            string preferences = Path.Combine(home, "preferences");
            File.WriteAllLines(preferences, File.ReadAllLines(preferences).Where(line => !line.StartsWith("DateLastPhonedHome")));

            phone.Run(home, "screen");
            Assert.Equal(13, Count(home, "select count(*) from perdiem_destination_rate where FiscalYear = " + year));
        }
    }
}
