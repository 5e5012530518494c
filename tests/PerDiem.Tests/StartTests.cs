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
            string output = phone.Run(phone.CopyOfLaunchedHome(), "screen\ntap FAQ & Resources\nscreen\ntap Frequently Asked Questions\nscreen");
            var screens = output.Split("> ");
            Assert.Contains("Tabs: *Per Diem Rates* | FAQ & Resources", screens[1]);
            Assert.Contains("[Button DestinationCityState:", screens[1]);
            Assert.Contains("[Button MonthlyButton: Monthly]", screens[1]);
            Assert.Contains("[Button RangeButton: Date Range]", screens[1]);
            Assert.Contains("[Button FiscalButton: Fiscal Year]", screens[1]);
            Assert.Contains("Page FAQPage: FAQ & Resources", screens[3]);
            Assert.Contains("Label: Frequently Asked Questions", screens[3]);
            Assert.Contains("Label: Resources", screens[3]);
            Assert.DoesNotContain("What is per diem?", screens[3]);
            Assert.Contains("Label: What is per diem?", screens[5]);
        }
    }
}
