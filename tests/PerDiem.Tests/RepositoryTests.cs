/*
 * Checks PerDiemRepository lookups on a SQLite file that Host.Program.CreateDatabase builds at a
 * temporary path. xUnit makes a new instance for each test, so each test gets its own file, which
 * Dispose deletes. Tests that need two years add fiscal year 2025 rows first, so lookups must keep
 * to the year asked.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PerDiem.Tests
{
    /// <summary>PerDiemRepository on a new database built from the bundled script.</summary>
    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// A new Guid for each instance keeps tests from sharing a database file.
        /// </summary>
        readonly string dbPath = Path.Combine(Path.GetTempPath(), "perdiem-repo-" + Guid.NewGuid() + ".db");
        readonly PerDiemRepository repository;

        public RepositoryTests()
        {
            Host.Program.CreateDatabase(dbPath);
            repository = new PerDiemRepository(dbPath);
        }

        public void Dispose() => File.Delete(dbPath);

        [Fact]
        public void SearchByStatePutsTheStandardRateFirst()
        {
            // The lower-case state "co" still matches Colorado's rows.
            var rates = repository.GetDestinationsByState("2026", "co");
            Assert.Equal(new[] { "Standard Rate", "Aspen", "Boulder", "Denver" }, rates.Select(rate => rate.City));
            Assert.Equal("Standard Rate", rates[0].CityState);
            Assert.Equal("Denver, CO", rates[3].CityState);
        }

        /// <summary>The destinations of fiscal year 2025 where they differ: 920 under another name, Virginia Beach under another ID.</summary>
        void StoreTheYearBefore()
        {
            // Destination 920 is Washington in 2026, so a lookup that ignored the year could
            // return Georgetown.
            repository.InsertRate(new PerDiemDestinationRate { FiscalYear = "2025", DestinationID = "920", City = "Georgetown", State = "DC", County = "District of Columbia", Meals = "74" });
            repository.InsertRate(new PerDiemDestinationRate { FiscalYear = "2025", DestinationID = "812", City = "Virginia Beach", State = "VA", County = "City of Virginia Beach", Meals = "74" });
        }

        [Fact]
        public void AZipPrefixFindsItsDestinationInTheYearAsked()
        {
            StoreTheYearBefore();
            // "2000%" is a LIKE pattern for zips starting with 2000; Assert.Single fails if the
            // 2025 row is returned as well.
            var rates = repository.GetDestinationByPartialZip("2026", "2000%");
            var washington = Assert.Single(rates);
            Assert.Equal("Washington, DC", washington.CityState);
            Assert.Equal("920", washington.DestinationID);
        }

        [Fact]
        public void AThreeWordNameFindsItsDestinationInTheYearAsked()
        {
            StoreTheYearBefore();
            // A lower-case city with its state appended finds only the 2026 ID 912, not the 2025
            // ID 812.
            var rates = repository.GetPartialCity("2026", "virginia beach va%");
            Assert.Equal(new[] { "912" }, rates.Select(rate => rate.DestinationID));
        }

        [Fact]
        public void LookupsOfWhatIsNotStoredGiveNull()
        {
            Assert.Null(repository.GetDestinationDetalsByZIP("2026", "99999"));
            // The lower-case month "dec" is accepted and gives 199 for destination 901.
            Assert.Equal("199", repository.GetLodgingMealsByMonth("2026", "901", "dec").Lodging);
            // "Meals" is not a month, so the lookup returns null and sets StatusMessage.
            Assert.Null(repository.GetLodgingMealsByMonth("2026", "901", "Meals"));
            Assert.Equal("Error: Invalid month", repository.StatusMessage);
        }
    }
}
