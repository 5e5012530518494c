using System.Collections.Generic;
using System.IO;
using SQLite;
using Xunit;

namespace PerDiem.Tests
{
    [Collection("phone")]
    public class FirstLaunchTests
    {
        readonly StandInPhone phone;

        public FirstLaunchTests(StandInPhone phone) => this.phone = phone;

        static int Count(string home, string query)
        {
            using var db = new SQLiteConnection(Path.Combine(home, "PerDiem.db"));
            return db.ExecuteScalar<int>(query);
        }

        [Fact]
        public void TheFirstLaunchDownloadsTheNewYearThenTheSlidesRecordASession()
        {
            var screens = StandInPhone.Screens(phone.FirstLaunchOutput);
            Assert.Contains("Page SimpleAppIntro", screens[0]);
            Assert.Contains("Label positionLabel: 1 / 5", screens[0]);
            Assert.Contains("Label positionLabel: 2 / 5", screens[2]);
            Assert.Contains("Tabs: *Per Diem Rates* | FAQ & Resources", screens[4]);

            string year = new PerDiemRepository(Path.Combine(phone.FirstLaunchHome, "PerDiem.db")).LatestLocalFiscalYear();
            Assert.True(int.Parse(year) > 2026);
            Assert.Equal(13, Count(phone.FirstLaunchHome, "select count(*) from perdiem_destination_rate where FiscalYear = " + year));
            Assert.Equal(16, Count(phone.FirstLaunchHome, "select count(*) from perdiem_destination_zip where FiscalYear = " + year));
            Assert.Equal(3, Count(phone.FirstLaunchHome, "select count(*) from mie_breakdown where FiscalYear = " + year));
            Assert.Equal(16, Count(phone.FirstLaunchHome, "select count(*) from usps"));
            Assert.Equal(1, Count(phone.FirstLaunchHome, "select count(*) from emptytable"));
            Assert.Equal(1, Count(phone.FirstLaunchHome, "select count(*) from perdiem_destination_rate where City = 'Washington' and State = 'VA' and FiscalYear = " + year));

            Assert.DoesNotContain("SimpleAppIntro", phone.SecondStartOutput);
        }

        [Fact]
        public void AFirstLaunchWithTheServerDownEndsAfterTheAlert()
        {
            string output = phone.Run(StandInPhone.NewHome(), "screen", new Dictionary<string, string> { ["GALVIVO_SERVER"] = "http://127.0.0.1:9" });
            Assert.Contains("ALERT Data Download Required | Your Per Diem rates weren't downloaded when connected to the internet. Launch the app at least once when online. | OK", output);
            Assert.DoesNotContain("> screen", output);
        }
    }
}
