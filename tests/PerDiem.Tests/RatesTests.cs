/*
 * Drives the rate screens for Aspen through StandInPhone command scripts, each run on a copy of
 * the launched device home. It checks the printed screens, the PDFs written to the device folders
 * and the messages left in its outbox. Screens splits the output so that index i is what command i
 * printed, which is how every screens index below is counted. Expected amounts come from the
 * sample rates: AspenLodging by month, $79 for a full day of meals and $59.25 for first and last
 * days. Month and fiscal-year step counts are worked out from today's date, so the same script
 * fits any day it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace PerDiem.Tests
{
    /// <summary>The rates tabs of a destination, and their PDF and email reports.</summary>
    [Collection("phone")]
    public class RatesTests
    {
        /// <summary>
        /// Three commands: open the destination search, type aspen, pick the first result. Every
        /// script index after it shifts by three.
        /// </summary>
        const string Aspen = "tap DestinationCityState\ntype searchBar aspen\npick destinationList 0\n";
        /// <summary>
        /// Four commands choosing five nights, three in September and two in October, so the trip
        /// spans two fiscal years. A destination must already be chosen.
        /// </summary>
        const string TripAcrossFiscalYears = "tap Date Range\ndate startDate 2026-09-28\ndate endDate 2026-10-03\ntap Done\n";
        readonly StandInPhone phone;

        public RatesTests(StandInPhone phone) => this.phone = phone;

        /// <summary>Aspen's lodging in each month of the sample rates, January first.</summary>
        static readonly int[] AspenLodging = { 350, 350, 350, 190, 190, 280, 280, 280, 200, 200, 200, 350 };

        /// <summary>
        /// Month 10 to 12 of year Y belongs to fiscal year Y + 1, and months 1 to 9 belong to Y.
        /// </summary>
        static int FiscalYear(DateTime date) => date.Month >= 10 ? date.Year + 1 : date.Year;

        /// <summary>
        /// Each repetition ends in a newline, so the result can be joined straight to the next
        /// command.
        /// </summary>
        static string Repeat(string command, int times) => string.Concat(Enumerable.Repeat(command + "\n", times));

        /// <summary>The texts that a PDF's first page shows, joined by "|".</summary>
        static string PdfText(string path)
        {
            // The content stream is decoded as Latin-1 so each byte maps to one character and the
            // regex sees the raw PDF operators.
            var content = Encoding.Latin1.GetString(new iTextSharp.text.pdf.PdfReader(path).GetPageContent(1));
            // Each match is a literal string drawn with the Tj operator; the lazy group stops at
            // the first closing parenthesis before Tj. The texts are joined with "|" so tests can
            // assert neighbouring texts in drawing order, as in "|$79|$59.25|".
            return string.Join("|", Regex.Matches(content, @"\((.*?)\)\s*Tj").Select(match => match.Groups[1].Value));
        }

        [Fact]
        public void TheMonthlyTabShowsTheMonthAndMovesAcrossFiscalYearsToTheEdgesOfTheLocalData()
        {
            var today = DateTime.Today;
            // Steps back to the nearest September before today's month. Month 11 gives (11 + 2) %
            // 12 + 1 = 2, month 10 gives 1, and month 9 gives 12, a full year back.
            int toSeptember = (today.Month + 2) % 12 + 1;
            // Steps back from today to the October that opens fiscal year 2026, the earliest month
            // the test expects to reach. The count is twelve per year since 2025 plus today's
            // month minus 10; today in month 12 of 2025 gives 0 * 12 + 12 - 10 = 2.
            int toFirstMonth = (today.Year - 2025) * 12 + today.Month - 10;
            // From that first month, going forward (FY - 2025) * 12 - 1 months lands on the
            // September that ends today's fiscal year; for fiscal year 2027 that is 23 steps.
            int toLastMonth = (FiscalYear(today) - 2025) * 12 - 1;
            // The second M&IE Breakdown tap closes the breakdown. The increases after the
            // September screen undo the decreases, so the walk back to the first month starts from
            // today again.
            var screens = StandInPhone.Screens(phone.Run(phone.CopyOfLaunchedHome(),
                Aspen + "tap M&IE Breakdown\nscreen\ntap M&IE Breakdown\n" + Repeat("tap DecreaseMonth", toSeptember) + "screen\n" +
                Repeat("tap IncreaseMonth", toSeptember) + Repeat("tap DecreaseMonth", toFirstMonth) + "screen\n" + Repeat("tap IncreaseMonth", toLastMonth) + "screen\n" + Aspen + "screen"));

            string first = screens[4];
            Assert.Contains("Label MonthLabel: " + today.ToString("MMMM yyyy"), first);
            Assert.Contains("Label MonthLodgingAmountLabel: $" + AspenLodging[today.Month - 1], first);
            // The trailing newline stops "$79" from matching a longer amount such as "$79.00"; the
            // same holds for "$20" below.
            Assert.Contains("Label MonthFullDayLabel: $79\n", first);
            Assert.Contains("Label MonthFirstLastDayLabel: $59.25", first);
            Assert.Contains("Label BreakdownBreakfastLabel: $20\n", first);
            Assert.Contains("Label BreakdownFirstLastDayLabel: $59.25", first);

            string september = screens[6 + toSeptember];
            // The breakdown was closed before the month changed, so it must not show again.
            Assert.DoesNotContain("BreakdownLayout", september);
            // AddMonths gives the calendar year of that September, which is the previous year when
            // today is in months 1 to 8.
            Assert.Contains("Label MonthLabel: September " + today.AddMonths(-toSeptember).Year, september);
            Assert.Contains("Label MonthLodgingAmountLabel: $200", september);

            // The September screen sits at 6 + toSeptember. One screen command, toSeptember
            // increases and toFirstMonth decreases follow before this screen.
            string firstMonth = screens[7 + 2 * toSeptember + toFirstMonth];
            Assert.Contains("Label MonthLabel: October 2025", firstMonth);
            // No DecreaseMonth button at the first month marks the lower edge of the local data.
            Assert.DoesNotContain("[Button DecreaseMonth", firstMonth);
            Assert.Contains("[Button IncreaseMonth", firstMonth);

            // ^5 skips the final screen and the three Aspen commands before it, landing on the
            // screen after the forward steps.
            string lastMonth = screens[^5];
            Assert.Contains("Label MonthLabel: September " + FiscalYear(today), lastMonth);
            Assert.DoesNotContain("[Button IncreaseMonth", lastMonth);
            Assert.Contains("[Button DecreaseMonth", lastMonth);

            // Choosing a destination goes back to today's month, with the arrows that it allows.
            Assert.Contains("Label MonthLabel: " + today.ToString("MMMM yyyy"), screens[^1]);
            // IncreaseMonth is expected to be hidden only when today is September, the last month
            // the forward steps reached.
            Assert.Equal(today.Month != 9, screens[^1].Contains("[Button IncreaseMonth"));
        }

        [Fact]
        public void TheDateRangeTabTotalsNightsAndMealsByMonthAndFiscalYear()
        {
            var screens = StandInPhone.Screens(phone.Run(phone.CopyOfLaunchedHome(),
                "tap Date Range\n" + Aspen + "tap Date Range\nscreen\ndate startDate 2026-12-13\ndate endDate 2026-12-16\ntap Done\nscreen\n" +
                TripAcrossFiscalYears + "tap DateLayoutExpander\nscreen"));
            // Index 0 is the Date Range tap made before any destination was chosen.
            Assert.Contains("ALERT  | Please select a destination first. | OK", screens[0]);
            Assert.Contains("Page RangeSelectionPage", screens[5]);

            // Aspen takes 1 to 3, the Date Range tap 4, its screen 5, and the two dates and Done 6
            // to 8.
            string december = screens[9];
            Assert.Contains("Label DateRangeLabel: December 13, 2026 - December 16, 2026", december);
            // Three December nights at $350 make $1,050.00. Meals are a first day and a last day
            // at $59.25 plus two full days at $79, so $59.25 + $158.00 + $59.25 = $276.50, and the
            // allowance is $1,050.00 + $276.50 = $1,326.50.
            Assert.Contains("Label: Dec\n        Label: $350.00\n        Label: 3\n        Label: $1,050.00", december);
            Assert.Contains("Label: First Day, Dec\n        Label: $59.25\n        Label: 1\n        Label: $59.25", december);
            // The full-day label keeps a space after the month, so the expected text includes it.
            Assert.Contains("Label: Full Day, Dec \n        Label: $79.00\n        Label: 2\n        Label: $158.00", december);
            Assert.Contains("Label: M&IE Total:\n        Label: $276.50\n        Label: Max Trip Allowance:\n        Label: $1,326.50", december);

            string across = screens[^1];
            // Lodging is split by month: three September and two October nights at $200, $1,000.00
            // in all. Meals are four full days at $79 and two travel days at $59.25, so $316.00 +
            // $118.50 = $434.50, and $1,434.50 with lodging.
            Assert.Contains("Label: Sep\n        Label: $200.00\n        Label: 3\n        Label: $600.00\n        Label: Oct\n        Label: $200.00\n        Label: 2\n        Label: $400.00", across);
            Assert.Contains("Label: Max Lodging Total:\n        Label: $1,000.00", across);
            Assert.Contains("Label: Full Day, Sep \n        Label: $79.00\n        Label: 2\n        Label: $158.00\n        Label: Full Day, Oct \n        Label: $79.00\n        Label: 2\n        Label: $158.00", across);
            Assert.Contains("Label: $434.50\n        Label: Max Trip Allowance:\n        Label: $1,434.50", across);
            // The expanded meal table has a column for each of the two fiscal years the trip
            // spans.
            Assert.Contains("Label: Meal\n          Label: FY 2026\n          Label: FY 2027\n          Label: Breakfast", across);
        }

        [Fact]
        public void TheFiscalYearTabListsOctoberToSeptemberAndMovesByYear()
        {
            int year = FiscalYear(DateTime.Today);
            // The screen dumps fall at 2 before a destination is chosen, at 8 after Aspen, at 10
            // after stepping back and at 12 after stepping forward.
            var screens = StandInPhone.Screens(phone.Run(phone.CopyOfLaunchedHome(),
                "tap Fiscal Year\ntap DecreaseFiscalYear\nscreen\ntap IncreaseFiscalYear\n" + Aspen + "tap Fiscal Year\nscreen\ntap DecreaseFiscalYear\nscreen\ntap IncreaseFiscalYear\nscreen"));
            // Stepping back works even before a destination is chosen.
            Assert.Contains("Label FiscalYearLabel: FY " + (year - 1), screens[2]);
            Assert.Contains("Label FiscalYearLabel: FY " + year, screens[8]);
            // Rows run October to September and match AspenLodging: October and September $200,
            // December $350, April $190.
            Assert.Contains("Label OctLodging: $200\n      Label OctFullDay: $79\n      Label OctFirstLast: $59.25", screens[8]);
            Assert.Contains("Label DecLodging: $350", screens[8]);
            Assert.Contains("Label AprLodging: $190", screens[8]);
            Assert.Contains("Label SepLodging: $200\n      Label SepFullDay: $79\n      Label SepFirstLast: $59.25", screens[8]);
            Assert.Contains("Label FiscalYearLabel: FY " + (year - 1), screens[10]);
            // After a step back, the forward button shows again with its ">" text.
            Assert.Contains("[Button IncreaseFiscalYear: >]", screens[10]);
            Assert.Contains("Label FiscalYearLabel: FY " + year, screens[12]);
        }

        [Fact]
        public void PdfsGoToTheDownloaderOnAndroidAndToTheDocumentsOnIosWithTheFiguresShown()
        {
            // The trip and the Fiscal Year tap come between the report taps so there is one report
            // for each tab.
            string reports = Aspen + "tap monthlyPDF\n" + TripAcrossFiscalYears + "tap dateRangePDF\ntap Fiscal Year\ntap monthlyFYPDF\n";
            string android = phone.CopyOfLaunchedHome();
            string output = phone.Run(android, reports);
            // On the default platform the monthly PDF is announced with a DOWNLOAD line naming the
            // Downloads folder in the device home.
            Assert.Contains("DOWNLOAD " + Path.Combine(android, "Downloads", "PerDiem_Data_Monthly.pdf"), output);
            Assert.Contains("ALERT PDF generated as PerDiem_Data_Monthly.pdf | Look in My Files > Internal Storage > Downloads to view this PDF | OK", output);
            string ios = phone.CopyOfLaunchedHome();
            // DEVICE_PLATFORM set to iOS changes the alert text, and the files are expected in the
            // home's Documents folder.
            output = phone.Run(ios, reports, new Dictionary<string, string> { ["DEVICE_PLATFORM"] = "iOS" });
            Assert.Contains("ALERT PDF generated as PerDiem_Data_FiscalYear.pdf | Look in the Files App under PerDiem to view this PDF | OK", output);

            foreach (var folder in new[] { Path.Combine(android, "Downloads"), Path.Combine(ios, "Documents") })
            {
                // Latin-1 reads the binary file byte for byte; the image subtype shows the PDF
                // embeds an image.
                Assert.Contains("/Subtype/Image", File.ReadAllText(Path.Combine(folder, "PerDiem_Data_Monthly.pdf"), Encoding.Latin1));
                // The " " between city and month is a separate drawn text.
                Assert.Contains("Aspen, CO| |" + DateTime.Today.ToString("MMMM yyyy"), PdfText(Path.Combine(folder, "PerDiem_Data_Monthly.pdf")));
                Assert.Contains("|$" + AspenLodging[DateTime.Today.Month - 1] + "|$79|$59.25|Breakfast|$20|", PdfText(Path.Combine(folder, "PerDiem_Data_Monthly.pdf")));
                string range = PdfText(Path.Combine(folder, "PerDiem_Data_DateRange.pdf"));
                Assert.Contains("|Sep|$200.00|3|$600.00|Oct|$200.00|2|$400.00|", range);
                Assert.Contains("|Full Day, Sep|$79.00|2|$158.00|Full Day, Oct|$79.00|2|$158.00|", range);
                Assert.Contains("Max Trip Allowance: $1,434.50", range);
                // October of fiscal year FY lies in calendar year FY - 1, which the fiscal-year
                // PDF prints beside the month.
                Assert.Contains("|Oct|" + (FiscalYear(DateTime.Today) - 1) + "|$200|$79|$59.25|", PdfText(Path.Combine(folder, "PerDiem_Data_FiscalYear.pdf")));
            }

            // With DEVICE_NETWORK set to None, only the connection alert is expected.
            output = phone.Run(phone.CopyOfLaunchedHome(), Aspen + "tap monthlyPDF", new Dictionary<string, string> { ["DEVICE_NETWORK"] = "None" });
            Assert.Contains("ALERT Cannot generate PDF | You need an internet connection to generate a PDF. | OK", output);
        }

        [Fact]
        public void EmailsCarryTheTablesOnIosAndThePdfOnAndroid()
        {
            // Four emails are sent: monthly, the date range twice, and the fiscal year. The
            // dateRangePDF tap in between adds no outbox entry, as the count of four shows.
            string reports = Aspen + "tap monthlyEmail2\n" + TripAcrossFiscalYears + "tap dateRangePDF\ntap dateRangeEmail\ntap dateRangeEmail\ntap Fiscal Year\ntap FYEmail2\n";
            string ios = phone.CopyOfLaunchedHome();
            phone.Run(ios, reports, new Dictionary<string, string> { ["DEVICE_PLATFORM"] = "iOS" });
            // Ordering by folder name is taken to match the order the emails were sent.
            var messages = Directory.GetDirectories(Path.Combine(ios, "outbox")).OrderBy(folder => folder).Select(folder => File.ReadAllText(Path.Combine(folder, "message.html"))).ToList();
            Assert.Equal(4, messages.Count);
            Assert.StartsWith("Subject: GALVIVO Monthly Per Diem Rates for Aspen, CO, " + DateTime.Today.ToString("MMMM yyyy"), messages[0]);
            Assert.Contains("<tr><td>$" + AspenLodging[DateTime.Today.Month - 1] + "</td><td>$79</td><td>$59.25</td></tr>", messages[0]);
            // Messages 1 and 2 are the two date-range emails, and both must carry the same tables.
            foreach (var range in messages.Skip(1).Take(2))
            {
                Assert.Contains("<tr><td>Sep</td><td>$200.00</td><td>3</td><td>$600.00</td></tr><tr><td>Oct</td><td>$200.00</td><td>2</td><td>$400.00</td></tr>", range);
                Assert.Contains("<tr><td>Full Day, Sep </td><td>$79.00</td><td>2</td><td>$158.00</td></tr>", range);
            }
            Assert.StartsWith("Subject: GALVIVO FY " + FiscalYear(DateTime.Today) + " Per Diem Rates for Aspen, CO", messages[3]);

            string android = phone.CopyOfLaunchedHome();
            phone.Run(android, reports);
            var folders = Directory.GetDirectories(Path.Combine(android, "outbox")).OrderBy(folder => folder).ToList();
            // On Android each message folder must hold exactly one PDF, since Single throws
            // otherwise. The attachment names differ from those of the saved reports.
            Assert.Equal(new[] { "PerDiem_Monthly.pdf", "PerDiem_DateRange.pdf", "PerDiem_DateRange.pdf", "PerDiem_FiscalRange.pdf" },
                folders.Select(folder => Path.GetFileName(Directory.GetFiles(folder, "*.pdf").Single())));
            // folders[2] is the second date-range email.
            Assert.Contains("|Full Day, Sep|$79.00|2|$158.00|", PdfText(Path.Combine(folders[2], "PerDiem_DateRange.pdf")));
            Assert.Contains("Please refer to the PDF attachment", File.ReadAllText(Path.Combine(folders[0], "message.html")));

            string output = phone.Run(phone.CopyOfLaunchedHome(), Aspen + "tap monthlyEmail2", new Dictionary<string, string> { ["DEVICE_NETWORK"] = "None" });
            Assert.Contains("ALERT Cannot send email | You need an internet connection to send an email. | OK", output);
        }
    }
}
