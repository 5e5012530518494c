/*
 * Checks the main page of a launched device and the FAQ & Resources tab, whose sections open and
 * close on taps. Screen dumps sit at command positions 0, 2, 4 and 8. The output at 6 holds the
 * OPEN line printed by tapping the online rates link.
 */
using Xunit;

namespace PerDiem.Tests
{
    [Collection("phone")]
    public class StartTests
    {
        readonly StandInPhone phone;

        public StartTests(StandInPhone phone) => this.phone = phone;

        [Fact]
        public void TheMainPageShowsTheRatesTabAndTheFaqTree()
        {
            string output = phone.Run(phone.CopyOfLaunchedHome(),
                "screen\ntap FAQ & Resources\nscreen\ntap Frequently Asked Questions\nscreen\ntap Resources\ntap Per diem rates online\ntap Frequently Asked Questions\nscreen");
            var screens = StandInPhone.Screens(output);
            Assert.Contains("Tabs: *Per Diem Rates* | FAQ & Resources", screens[0]);
            Assert.Contains("[Button DestinationCityState:", screens[0]);
            Assert.Contains("[Button MonthlyButton: Monthly]", screens[0]);
            Assert.Contains("[Button RangeButton: Date Range]", screens[0]);
            Assert.Contains("[Button FiscalButton: Fiscal Year]", screens[0]);
            Assert.Contains("Page FAQPage: FAQ & Resources", screens[2]);
            Assert.Contains("Label: Frequently Asked Questions", screens[2]);
            Assert.Contains("Label: Resources", screens[2]);
            // Questions stay hidden until their section is tapped.
            Assert.DoesNotContain("What is per diem?", screens[2]);
            Assert.Contains("Label: What is per diem?", screens[4]);
            Assert.Contains("OPEN https://www.galvivo.gov/travel/perdiem", screens[6]);
            Assert.Contains("Label: Per diem rates online", screens[8]);
            // A second tap on Frequently Asked Questions closed it while Resources stayed open.
            Assert.DoesNotContain("What is per diem?", screens[8]);
        }
    }
}
