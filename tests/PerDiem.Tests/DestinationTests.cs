/*
 * Drives the app on the shared StandInPhone with text scripts, one command per line, and checks
 * the screens it prints. Each test takes a home folder from phone.CopyOfLaunchedHome(), and
 * running the same folder again, as the favorites test does, carries the stored favorites and
 * recents over, standing for a restart. StandInPhone.Screens gives one entry per command, so each
 * index below is that command's position in the script, counting from 0. Choose adds three
 * commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SQLite;
using Xunit;

namespace PerDiem.Tests
{
    /// <summary>Finding a destination: search, recents, favorites, current location; what's new.</summary>
    [Collection("phone")]
    public class DestinationTests
    {
        /// <summary>
        /// The fixture comes in through the constructor, as xUnit gives it to the tests of the
        /// "phone" collection, which run one after another.
        /// </summary>
        readonly StandInPhone phone;

        public DestinationTests(StandInPhone phone) => this.phone = phone;

        /// <summary>
        /// Opens the search page from the destination button, types the text into searchBar, then
        /// picks that row, counted from 0, of destinationList. Choose("co", 3) therefore picks the
        /// fourth row that "co" lists.
        /// </summary>
        static string Choose(string search, int row) => "tap DestinationCityState\ntype searchBar " + search + "\npick destinationList " + row + "\n";

        /// <summary>The first label of each row of a list on the search page.</summary>
        static List<string> Rows(string screen, string list)
        {
            // If the list is not on the screen, IndexOf gives -1 and Substring throws
            // ArgumentOutOfRangeException. Lines after the list's heading belong to it while they
            // start with six spaces.
            var lines = screen.Substring(screen.IndexOf("Repeater " + list)).Split('\n');
            var rows = new List<string>();
            for (int i = 1; i < lines.Length && lines[i].StartsWith("      "); i++)
                if (lines[i].EndsWith("StackLayout (tap)"))
                    rows.Add(lines[i + 1].Trim().Substring("Label: ".Length));
            return rows;
        }

        [Fact]
        public void SearchListsAStateAZipPrefixOrAPartialNameAndEmptyTextShowsTheStartView()
        {
            // Screens 2, 4, 6, 8, 10 and 12 follow the searches in turn: "va", the ZIP prefix
            // "2322", "balt", "xyz", text of only spaces, and empty text.
            var screens = StandInPhone.Screens(phone.Run(phone.CopyOfLaunchedHome(),
                "tap DestinationCityState\ntype searchBar va\nscreen\ntype searchBar 2322\nscreen\ntype searchBar balt\nscreen\n" +
                "type searchBar xyz\nscreen\ntype searchBar    \nscreen\ntype searchBar\nscreen"));
            Assert.Contains("0: Standard Rate | Applies for all locations without specified rates\n    1: Richmond, VA | Richmond City\n", screens[2]);
            Assert.Contains(": Washington, VA | DC and adjacent VA and MD counties and cities", screens[2]);
            Assert.Contains("0: Richmond, VA | Richmond City", screens[4]);
            Assert.DoesNotContain("1: ", screens[4]);
            Assert.Contains("0: Baltimore, MD | Baltimore City", screens[6]);
            // A search that matches nothing shows the prompt label and no rows.
            Assert.Contains("Label: Search by city, county, two-letter state or ZIP code", screens[8]);
            Assert.DoesNotContain("0: ", screens[8]);
            // Text of only spaces shows currentButton but not favesRecentslists. Empty text shows
            // that layout and no ListView at all.
            Assert.Contains("[Button currentButton: ]", screens[10]);
            Assert.DoesNotContain("favesRecentslists", screens[10]);
            Assert.Contains("StackLayout favesRecentslists", screens[12]);
            Assert.DoesNotContain("ListView", screens[12]);

            // A name that one destination starts with also finds the places of that name at the
            // standard rate.
            string home = phone.CopyOfLaunchedHome();
            // The rows are written into this folder's database before the app runs on it, so the
            // search below sees them.
            using (var db = new SQLiteConnection(Path.Combine(home, "PerDiem.db")))
            {
                db.Execute("insert into usps (Zip, City, County, State) values ('20701', 'ANNAPOLIS JUNCTION', 'HOWARD', 'MD')");
                // The year three months ahead is the federal fiscal year that begins each October:
                // a day in October gives the next calendar year, and a day in September gives the
                // current one.
                db.Execute("insert into perdiem_destination_zip (DestinationID, Zip, FiscalYear, State) values ('930', '20701', ?, 'MD')", DateTime.Today.AddMonths(3).Year);
            }
            string annapolis = StandInPhone.Screens(phone.Run(home, "tap DestinationCityState\ntype searchBar ann\nscreen"))[2];
            Assert.Contains("0: Annapolis, MD | Anne Arundel\n    1: Standard Rate | Applies for all locations without specified rates\n", annapolis);
        }

        [Fact]
        public void AChosenDestinationIsShownAndGoesIntoRecents()
        {
            // Choose fills commands 0 to 2, so screens[3] is the home page after the pick and
            // screens[5] is the search page opened again.
            var screens = StandInPhone.Screens(phone.Run(phone.CopyOfLaunchedHome(), Choose("co", 3) + "screen\ntap DestinationCityState\nscreen"));
            Assert.Contains("[Button DestinationCityState: Denver, CO]", screens[3]);
            Assert.Contains("Label MonthLodgingAmountLabel: $199", screens[3]);
            Assert.Equal(new[] { "Denver, CO" }, Rows(screens[5], "recentsList"));
        }

        [Fact]
        public void RecentsKeepTheLastFiveAndFavoritesTakeThreeAcrossRestarts()
        {
            string home = phone.CopyOfLaunchedHome();
            // The six picks fill commands 0 to 17. Command 18 opens search, 19 prints, 20 to 23
            // are the four star taps, 24 prints, 25 taps the button and 26 prints.
            string output = phone.Run(home, Choose("denv", 0) + Choose("aspen", 0) + Choose("bould", 0) + Choose("rich", 0) + Choose("balt", 0) + Choose("annap", 0) +
                "tap DestinationCityState\nscreen\ntap ☆\ntap ☆\ntap ☆\ntap ☆\nscreen\ntap Add to Favorites\nscreen");
            var screens = StandInPhone.Screens(output);
            // Recents hold five, newest first, so Denver, the first pick, has dropped out.
            Assert.Equal(new[] { "Annapolis, MD", "Baltimore, MD", "Richmond, VA", "Boulder, CO", "Aspen, CO" }, Rows(screens[19], "recentsList"));
            // The fourth star, tapped when three favorites are already set, brings up the limit
            // alert.
            Assert.Contains("ALERT Maximum Number of Favorites Added | You have added the maximum number of favorites | OK", screens[23]);
            // Screen.Find takes the first ☆ shown, so the stars are set in recents order. A
            // starred place leaves recents and is shown in capitals among the favorites.
            Assert.Equal(new[] { "ANNAPOLIS, MD", "BALTIMORE, MD", "RICHMOND, VA" }, Rows(screens[24], "favoritesList"));
            Assert.Equal(new[] { "Boulder, CO", "Aspen, CO" }, Rows(screens[24], "recentsList"));
            Assert.Contains("ALERT Maximum Number of Favorites Added", screens[25]);
            Assert.Equal(new[] { "Boulder, CO", "Aspen, CO" }, Rows(screens[26], "recentsList"));

            // Same folder, so both lists come back from the last run. Tapping ★ unstars ANNAPOLIS,
            // which returns at the head of recents; EDIT and then Delete remove that head row.
            screens = StandInPhone.Screens(phone.Run(home, "tap DestinationCityState\ntap ★\nscreen\ntap EDIT\ntap Delete\nscreen\ntap DONE\ntap Aspen, CO\nscreen"));
            Assert.Equal(new[] { "BALTIMORE, MD", "RICHMOND, VA" }, Rows(screens[2], "favoritesList"));
            Assert.Equal(new[] { "Annapolis, MD", "Boulder, CO", "Aspen, CO" }, Rows(screens[2], "recentsList"));
            Assert.Equal(new[] { "Boulder, CO", "Aspen, CO" }, Rows(screens[5], "recentsList"));
            Assert.Contains("Label recentsStatus: DONE", screens[5]);
            // Tapping a recent, here Aspen, makes it the destination shown on the home page.
            Assert.Contains("[Button DestinationCityState: Aspen, CO]", screens[8]);
            Assert.Contains("Label MonthLodgingAmountLabel: $350", screens[8]);
        }

        [Fact]
        public void TheCurrentLocationBecomesTheDestinationAndARecent()
        {
            // Geolocation reads these coordinates from DEVICE_LOCATION, and Geocoding names the
            // nearest place in its table.
            var richmond = new Dictionary<string, string> { ["DEVICE_LOCATION"] = "37.54,-77.43" };
            // Index 0 prints the first launch, 1 to 3 pick Aspen, 5 taps currentButton, and 6 and
            // 8 print.
            var screens = StandInPhone.Screens(phone.Run(phone.CopyOfLaunchedHome(), "screen\n" + Choose("aspen", 0) + "tap DestinationCityState\ntap currentButton\nscreen\ntap DestinationCityState\nscreen", richmond));
            Assert.Contains("[Button DestinationCityState: Richmond, VA]", screens[0]);
            Assert.Contains("Label MonthLodgingAmountLabel: $150", screens[0]);
            Assert.Contains("[Button DestinationCityState: Richmond, VA]", screens[6]);
            Assert.Contains("Label MonthLodgingAmountLabel: $150", screens[6]);
            Assert.Equal(new[] { "Aspen, CO", "Richmond, VA" }, Rows(screens[8], "recentsList"));

            var off = StandInPhone.Screens(phone.Run(phone.CopyOfLaunchedHome(), "screen\ntap DestinationCityState\ntap currentButton\nscreen"));
            Assert.Contains("[Button DestinationCityState: No current location - please search]", off[0]);
            Assert.Contains("Page SearchPage", off[3]);
        }

        [Fact]
        public void WhatIsNewShowsOnceOnTheSecondStart()
        {
            // SecondStartOutput is the output of a second start: What's New comes first, and
            // screens[2] shows the tabs with Per Diem Rates current.
            var screens = StandInPhone.Screens(phone.SecondStartOutput);
            Assert.Contains("Page NewStuffPage: What's New", screens[0]);
            Assert.Contains("Tabs: *Per Diem Rates* | FAQ & Resources", screens[2]);
            // A fresh copy of the launched home opens without the What's New page.
            Assert.DoesNotContain("NewStuffPage", phone.Run(phone.CopyOfLaunchedHome(), "screen"));
        }
    }
}
