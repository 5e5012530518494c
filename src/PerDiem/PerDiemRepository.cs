/*
 * Wraps one SQLite connection over the per diem tables (perdiem_destination_rate,
 * perdiem_destination_zip, mie_breakdown, usps and emptytable) with lookup, search and bulk-load
 * methods. Lookups usually chain: a place or ZIP leads through perdiem_destination_zip to
 * destination IDs, and an ID plus fiscal year leads to a row of perdiem_destination_rate. The
 * free-text searches split the input on commas and spaces and pick a query by token count. Most
 * then drop rows that repeat a "City - State" key, build the CityState display label, rewrite the
 * DC-area county's state and move the standard-rate row to the front. Most readers catch
 * exceptions, store the message in StatusMessage and return null or an empty list, while the load
 * methods catch nothing. The load methods (DeleteFiscalYear, DeleteUSPS, the Insert methods and
 * UpdateStandardRates) run on the same connection, which the transaction methods control.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PerDiem
{
    public class PerDiemRepository
    {
        /// <summary>
        /// Lodging column names of perdiem_destination_rate, one per month. GetLodgingMealsByMonth
        /// splices the chosen name into SQL text, so only these twelve values may reach that query.
        /// </summary>
        private static readonly string[] MonthColumns = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        /// <summary>
        /// The single connection every method uses. Because queries, deletes and the transaction
        /// calls all run on it, a transaction begun with BeginTransaction covers whatever else runs
        /// on this instance until Commit or Rollback.
        /// </summary>
        private SQLite.SQLiteConnection dbConn;
        /// <summary>
        /// Holds the most recent caught failure as "Error: &lt;message&gt;". Only catch blocks and
        /// the invalid-month check write it, and nothing in this class resets it, so it can still
        /// show an old error after a later success. A null or empty result is the signal to read
        /// it.
        /// </summary>
        public string StatusMessage { get; set; }

        /// <summary>
        /// The connection is opened here with no catch, so a path that cannot be opened throws to
        /// the caller instead of setting StatusMessage.
        /// </summary>
        public PerDiemRepository(string dbPath)
        {
            
            if (dbConn == null)
            {
                dbConn = new SQLite.SQLiteConnection(dbPath, true);
            }
        }

        /// <summary>
        /// Lists the database's tables by reading SQLite's sqlite_master catalog, mapping each
        /// row's name column onto TableNames. No catch, so errors propagate.
        /// </summary>
        public List<TableNames> GetTableNames()
        {
            return dbConn.Query<TableNames>("SELECT name FROM sqlite_master WHERE type='table';");
        }

        public List<TableNames> GetTableColumns(string table)
        {
            return dbConn.Query<TableNames>("PRAGMA table_info(\"" + (table ?? string.Empty).Replace("\"", "\"\"") + "\")");
        }

        /// <summary>
        /// Returns the highest FiscalYear in the rate table as text. An aggregate without GROUP BY
        /// always yields one row, so index 0 exists even for an empty table, where FY comes back
        /// null. The catch covers failures such as a missing table.
        /// </summary>
        public string LatestLocalFiscalYear()
        {
            try
            {
                var allFiscalYears = dbConn.Query<FYString>("SELECT MAX(FiscalYear) as FY FROM perdiem_destination_rate");
                return allFiscalYears[0].FY; //return rate for 1st result??
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Mirror of LatestLocalFiscalYear using MIN, with the same single-row and null-on-empty
        /// behaviour.
        /// </summary>
        public string EarliestLocalFiscalYear()
        {
            try
            {
                var allFiscalYears = dbConn.Query<FYString>("SELECT MIN(FiscalYear) as FY FROM perdiem_destination_rate");
                return allFiscalYears[0].FY; //return rate for 1st result??
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the meals rate and one month's lodging rate for a destination in a fiscal year.
        /// The chosen month column is aliased to Lodging, so one result type serves all twelve
        /// months.
        /// </summary>
        public MonthLodgingMeals GetLodgingMealsByMonth(string fYear, string DID, string month)
        {
            try
            {
                // Column names cannot be bound as parameters, so the month is checked against
                // MonthColumns before it is spliced in. The check ignores case, so "jan" passes,
                // and because SQLite column names are case-insensitive it still names the Jan
                // column.
                if (!MonthColumns.Contains(month, StringComparer.OrdinalIgnoreCase))
                {
                    StatusMessage = string.Format("Error: {0}", "Invalid month");
                    return null;
                }
                // Only month is concatenated into the SQL; fiscal year and destination ID stay
                // bound parameters.
                var rate = dbConn.Query<MonthLodgingMeals>("SELECT meals, " + month + " as Lodging from perdiem_destination_rate WHERE FiscalYear = ? AND DestinationID = ?", fYear, DID);
                // With no matching row the index throws, and the catch returns null with the
                // reason in StatusMessage.
                return rate[0]; //return rate for 1st result
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the rate row for a destination ID in a fiscal year, optionally narrowed by
        /// state, and fills its CityState display label.
        /// </summary>
        public PerDiemDestinationRate GetDestinationDetailByID(string fYear, string DID, string state = null)
        {
            try
            {
                // This unfiltered result stands when state is null or three or more characters
                // long, which the code treats as a country rather than a state.
                var rate = dbConn.Query<PerDiemDestinationRate>("SELECT * FROM perdiem_destination_rate WHERE FiscalYear = ? AND DestinationID = ?", fYear, DID);
                // Codes shorter than three characters add a State filter. For example, "NA" has
                // length 2, so this filtered query runs, and then the next check replaces its
                // result with the unfiltered one.
                if (state != null && state.Length < 3) //ensure it is a state, not a country
                {
                    rate = dbConn.Query<PerDiemDestinationRate>("SELECT * FROM perdiem_destination_rate WHERE FiscalYear = ? AND DestinationID = ? and State=?", fYear, DID, state);
                }
                // So for "NA" the State filter is discarded and every row for the ID and year
                // comes back, just as for a null state.
                if (state == "NA")
                {
                    rate = dbConn.Query<PerDiemDestinationRate>("SELECT * FROM perdiem_destination_rate WHERE FiscalYear = ? AND DestinationID = ?", fYear, DID);
                }
                // CityState joins City and State with a comma, e.g. Springfield and IL give
                // "Springfield, IL". A standard-rate row shows its City text alone.
                foreach(var chunk in rate)
                {
                    chunk.CityState = chunk.City + ", " + chunk.State;
                    if (chunk.City == "Standard Rate")
                    {
                        chunk.CityState = chunk.City;
                    }
                }
                // Only the first row is returned even when several rows match.
                return rate[0]; //catch if no data is given back and give a default answer
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up distinct city and county rows for a set of destination IDs in one fiscal year
        /// with a single IN query.
        /// </summary>
        public List<PerDiemDestinationRate> GetCityStateCountiesByIDs(string fYear, List<PerDiemDestinationZip> DIDs)
        {
            // Builds one placeholder per ID. Three IDs give "(?,?,?)" with arguments [id1, id2,
            // id3, fYear], and an empty list gives "()".
            string queryValue = "(";
            var queryArgs = new List<object>();
            foreach (var (value, i) in DIDs.Select((value, i) => (value, i)))
            {
                if (i == 0)
                {
                    queryValue = queryValue + "?"; //if the first, start with ;(;
                }
                else
                {
                    queryValue = queryValue + ",?";
                }
                // DIDs[i] is the same item as value. Each placeholder and its argument are added
                // in the same step, so they stay in order.
                queryArgs.Add(DIDs[i].DestinationID);
            }
            queryValue = queryValue + ")";
            // fYear goes last because its placeholder follows the IN list in the SQL text. Adding
            // it earlier would shift every argument onto the wrong placeholder.
            queryArgs.Add(fYear);
            try
            {
                // Only destinationid, city and county are selected, so the other fields of each
                // result, State included, keep their defaults, and CityState is not set here.
                var rates = dbConn.Query<PerDiemDestinationRate>("SELECT distinct destinationid, city, county FROM perdiem_destination_rate WHERE destinationid in " + queryValue + " AND FiscalYear = ?", queryArgs.ToArray());
               
                return rates;
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Resolves a city, state and county to a rate row in three steps: the USPS ZIPs for the
        /// place, the destination IDs for those ZIPs in the year, and then the detail of the first
        /// ID.
        /// </summary>
        public PerDiemDestinationRate GetDestinationDetailByCityStateCounty(string fYear, CityStateCounty cityState)
        {
            var rate = new PerDiemDestinationRate();
            try
            {
               
                //get list of usps matching city, state, and county
                var ZIPs = dbConn.Query<USPS>("select distinct * from usps where city = ? and county like ? and state = ?", cityState.City, cityState.County, cityState.State);
                // GetDestinationIDsByZIPs returns null on its own error and an empty list when
                // nothing matches. Either way DIDs[0] throws here, and this method returns null
                // with StatusMessage describing the last failure.
                var DIDs = GetDestinationIDsByZIPs(fYear, ZIPs);
                // Only the first destination ID is used when the ZIPs span several destinations.
                var rates = GetDestinationDetailByID(fYear, DIDs[0].DestinationID);
                return rates;//rate matching this value
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        public List<USPS> GetZIPsByCityStateCounty(string fYear, CityStateCounty cityState)
        {
            try
            {
                // City and county are uppercased before matching the usps table. A null City or
                // County throws inside the try.
                var ZIPs = dbConn.Query<USPS>("select distinct * from usps where city = ? and county like ? and state = ?", cityState.City.ToUpper(), cityState.County.ToUpper(), cityState.State);
                return ZIPs;
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                // On failure this returns an empty list rather than null, unlike most readers
                // here, so callers can enumerate the result without a null check.
                return new List<USPS>();
            }
        }

        /// <summary>
        /// Returns the rate rows that match a city, county, state and fiscal year, read as
        /// PerDiemDestinationZip objects.
        /// </summary>
        public List<PerDiemDestinationZip> GetDestinationIDsByPerDiemZIPs(string fYear, CityStateCounty cityState)
        {
            // For a Standard Rate request before fiscal year 2018, state is forced to "NA", and
            // the query must then match that value. The && short-circuits, so fYear is parsed only
            // for Standard Rate. The parse runs outside the try: a non-numeric fYear throws
            // FormatException to the caller, while null converts to 0 and counts as before 2018.
            if (cityState.City == "Standard Rate" && Convert.ToInt32(fYear) < 2018)
            {
                // This writes to the caller's CityStateCounty object, so the caller sees State as
                // "NA" afterwards.
                cityState.State = "NA";
            }
            try
            {

                // Rows of perdiem_destination_rate are read into PerDiemDestinationZip, so only
                // columns whose names match its properties are filled. County uses LIKE, while
                // city and state match exactly.
                var DIDs = dbConn.Query<PerDiemDestinationZip>("select distinct * from perdiem_destination_rate where city = ? and county like ? and state = ? and FiscalYear=?", cityState.City, cityState.County, cityState.State, fYear);
                return DIDs;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format("Error: {0}", ex.Message);
            return null;
        }
    }

        /// <summary>
        /// The same USPS lookup as GetZIPsByCityStateCounty, driven by a rate row's City, County
        /// and State. Here a failure returns null instead of an empty list.
        /// </summary>
        public List<USPS> GetZIPsByPerDiemDestination(string fYear, PerDiemDestinationRate cityState)
        {
            try
            {
                var ZIPs = dbConn.Query<USPS>("select distinct * from usps where city = ? and county like ? and state = ?", cityState.City.ToUpper(), cityState.County.ToUpper(), cityState.State);
                return ZIPs;
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Maps USPS ZIPs to the distinct destination IDs that cover them in a fiscal year. The
        /// placeholder list is built as in GetCityStateCountiesByIDs, with fYear bound last.
        /// </summary>
        public List<PerDiemDestinationZip> GetDestinationIDsByZIPs(string fYear, List<USPS> ZIPs)
        {
            string queryValue = "(";
            var queryArgs = new List<object>();
            foreach (var (value, i) in ZIPs.Select((value, i) => (value, i)))
            {
                if (i == 0)
                {
                    queryValue = queryValue + "?"; //if the first, start with ;(;
                }
                else
                {
                    queryValue = queryValue + ",?";
                }
                // ZIPs[i] is the same item as value. Each zip's placeholder and argument are added
                // together, so they stay in step.
                queryArgs.Add(ZIPs[i].Zip);
            }
            queryValue = queryValue + ")";
            queryArgs.Add(fYear);
            try
            {
                // Only destinationid is selected, so the other fields of each result keep their
                // defaults.
                var DIDs = dbConn.Query<PerDiemDestinationZip>("select distinct destinationid from perdiem_destination_zip where zip in " + queryValue + " and fiscalyear = ?", queryArgs.ToArray());
                return DIDs;
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        public virtual PerDiemDestinationZip GetDestinationIDByZip(string fYear, string ZIP)
        {
            // A ZIP may map to several destinations, and this takes whichever row comes first. No
            // row makes the index throw, and the catch returns null.
            try
            {
                var DIDs = dbConn.Query<PerDiemDestinationZip>("select destinationid from perdiem_destination_zip where zip = ? and fiscalyear = ?", ZIP, fYear);
                return DIDs[0];
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Picks one destination for a ZIP by taking the largest destinationid. An aggregate
        /// without GROUP BY always returns one row, so DIDs[0] exists, and when nothing matches its
        /// DestinationID is null. There is no catch, so database errors reach the caller.
        /// </summary>
        public PerDiemDestinationZip GetDistinctDestinationIDByZip(string fYear, string ZIP)
        {
            var DIDs = dbConn.Query<PerDiemDestinationZip>("select max(destinationid) as destinationid from perdiem_destination_zip where zip = ? and fiscalyear = ?", ZIP, fYear);
            return DIDs[0];
        }

        public PerDiemDestinationRate GetDestinationDetalsByZIP(string fYear, string ZIP)
        {
            // When the ZIP lookup fails, DID is null and the ?. passes a null ID on. In SQL, =
            // NULL matches no row, so GetDestinationDetailByID indexes an empty list and returns
            // null.
            PerDiemDestinationZip DID = GetDestinationIDByZip(fYear, ZIP);
            PerDiemDestinationRate rate = GetDestinationDetailByID(fYear, DID?.DestinationID);
            return rate;
        }

        /// <summary>
        /// Picks the largest destination ID for the ZIP instead of the first row. DID is not
        /// null-checked because the MAX query always returns a row, but an error in that query is
        /// not caught and propagates.
        /// </summary>
        public PerDiemDestinationRate GetMyLocationDetalsByZIP(string fYear, string ZIP)
        {
            PerDiemDestinationZip DID = GetDistinctDestinationIDByZip(fYear, ZIP);
            PerDiemDestinationRate rate = GetDestinationDetailByID(fYear, DID.DestinationID);
            return rate;
        }

        /// <summary>
        /// Lists one state's destinations for a fiscal year, ordered by city. The standard-rate row
        /// is moved to the front, rows whose County is "STANDARD RATE" are removed, and later rows
        /// with the same City and State are dropped.
        /// </summary>
        public List<PerDiemDestinationRate> GetDestinationsByState(string fYear, string state)
        {
            try
            {
                // The state is uppercased, so "co" and "CO" give the same rows. A null state
                // throws inside the try, and the method returns null.
                var rates = dbConn.Query<PerDiemDestinationRate>("SELECT distinct destinationid, city, county, state FROM perdiem_destination_rate WHERE FiscalYear = ? AND state = ? order by city", fYear, state.ToUpper());
                //first move the standard ratr to the front. Always 
                int value = 0;
                // value ends as the index of the last row whose City is "Standard Rate". With no
                // such row it stays 0, so the move below leaves the first row where it is.
                int ind = 0;
                if (rates.Count > 0)
                {
                    foreach (var chunk in rates)
                    {
                        chunk.CityState = chunk.City + ", " + chunk.State;
                        if (chunk.City == "Standard Rate")
                        {
                            chunk.CityState = chunk.City;
                            value = ind;
                        }
                        ind = ind + 1;
                    }
                }

                // With no rows, rates[0] throws and the catch returns null, so an empty state or
                // year yields null rather than an empty list. Example of the move: rows [A, B,
                // Standard Rate] give value 2 and end as [Standard Rate, A, B].
                PerDiemDestinationRate Item = rates[value];
                // remove from the current location
                rates.RemoveAt(value);

                // insert at the desired place
                rates.Insert(0, Item);
                // The comparison is exact and case-sensitive. It runs after the move, so it can
                // also remove the row just placed first.
                rates.RemoveAll(chunk => chunk.County == "STANDARD RATE");
                var distict = new List<PerDiemDestinationRate>();//remove all duplicates
                // Keeps the first row for each "City - State" key and drops later ones. Every
                // row's key is recorded whether or not the row is kept. Example: keys A - X, A -
                // X, B - X keep the first and third rows.
                if (rates != null && rates.Count > 0)
                {
                    CityStateCounty chunk = new CityStateCounty();
                    var chunkId = new List<string>();
                    foreach (var chunk2 in rates)
                    {
                        var found = false;
                        var testValue = chunk2.City + " - " + chunk2.State;
                        if(chunkId.Contains(testValue))
                        {
                            found = true;
                        }
                        if (!found)
                        {
                            distict.Add(chunk2);
                        }
                        chunkId.Add(chunk2.City + " - " + chunk2.State);
                    }
                }
                else
                {
                    distict = rates;
                }
                return distict;
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the distinct USPS places that match a state, county and city, all compared in
        /// upper case, with CityState filled for display.
        /// </summary>
        public List<CityStateCounty> GetDestinationsByCityStateCounty(string fYear, CityStateCounty cityState)
        {
            try
            {
                // County uses = here, not LIKE, so no wildcards apply and the full county name is
                // needed. A null in any of the three fields throws during ToUpper, and the method
                // returns null.
                List<CityStateCounty> rates = dbConn.Query<CityStateCounty>("select distinct city, county, state from usps where state=? and county=? and city=? order by city", cityState.State.ToUpper(), cityState.County.ToUpper(), cityState.City.ToUpper());

                foreach (var chunk in rates)
                {
                    chunk.CityState = chunk.City + ", " + chunk.State;
                    if (chunk.City == "Standard Rate")
                    {
                        chunk.CityState = chunk.City;
                    }
                }

                return rates;
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        public List<PerDiemDestinationRate> GetDestinationByPartialZip(string fYear, string partialZip)
        {
            var result = new List<PerDiemDestinationRate>();
            try
            {
                // A partial ZIP matches through LIKE, so callers supply any wildcard themselves.
                // The join keeps the rate rows of the ZIPs' own fiscal year.
                var rates = dbConn.Query<PerDiemDestinationRate>("select * from perdiem_destination_zip p join perdiem_destination_rate r on p.DestinationID=r.DestinationID and p.FiscalYear=r.FiscalYear where p.Zip like ? and p.FiscalYear=?", partialZip, fYear);
                // Labels each row as City, State, or City alone for the standard-rate row.
                foreach (var chunk in rates)
                {
                    chunk.CityState = chunk.City + ", " + chunk.State;
                    if (chunk.City == "Standard Rate")
                    {
                        chunk.CityState = chunk.City;
                    }
                }
                // A row is dropped if any of three tests holds: its "City - State" key was already
                // seen; it is a Standard Rate row and an earlier key already contains "Standard
                // Rate", even under another state; or it is the Washington row of the DC-area
                // county listed under a state other than DC.
                var distict = new List<PerDiemDestinationRate>();//remove all duplicates
                if (rates != null && rates.Count > 0)
                {
                    CityStateCounty chunk = new CityStateCounty();
                    var chunkId = new List<string>();
                    var counter = 0;
                    foreach (var chunk2 in rates)
                    {
                        var found = false;
                        var testValue = chunk2.City + " - " + chunk2.State;
                        if (chunkId.Contains(testValue))
                        {
                            found = true;
                        }
                        // a is the first recorded key containing "Standard Rate", or null while
                        // none has been seen. Example: after "Standard Rate - X", a Standard Rate
                        // row in Y has a different key but is dropped here, so at most one
                        // standard-rate row survives.
                        var a = chunkId.FirstOrDefault(stringToCheck => stringToCheck.Contains("Standard Rate"));
                        if(counter >= 1 && !(a is null))
                        {
                            if (chunk2.City == "Standard Rate")
                            {
                                found = true;
                            }
                        }
                        // The DC-area destination can come back once per state it spans. This
                        // keeps only the row whose State is "DC".
                        if (chunk2.City == "Washington" && chunk2.County == "DC and adjacent VA and MD counties and cities" && chunk2.State != "DC")
                        {
                            found = true;
                        }
                        if (!found)
                        {
                            distict.Add(chunk2);
                        }
                        // Keys of dropped rows are recorded as well, so a later row with the same
                        // key as a dropped one is also dropped.
                        chunkId.Add(chunk2.City + " - " + chunk2.State);
                        counter++;
                    }
                }
                else
                {
                    distict = rates;
                }
                return distict;
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Searches place names for free text, choosing a query by the number of tokens in the
        /// text.
        /// </summary>
        public List<PerDiemDestinationRate> GetDestinationByPartialCityCounty(string fYear, string partialName)
        {
            //first split state code from other info
            string[] possibles = partialName.Split(new[] { ",", " " }, StringSplitOptions.RemoveEmptyEntries);
            // Commas and spaces both separate tokens, and empty pieces are discarded, e.g. "Santa
            // Fe, NM" gives ["Santa", "Fe", "NM"], three tokens. A null partialName throws here,
            // outside the try, so the exception reaches the caller. An empty or all-separator
            // string gives zero tokens and the default empty list.
            var possibleLen = possibles.Length;

            try
            {
                switch (possibleLen)
                {
                    case 1:
                        {
                            // One token: the whole partialName, not the split token, is the
                            // pattern, so separators at its ends stay in it. The query goes from
                            // usps city or county matches to their ZIPs, to those ZIPs'
                            // destination IDs in the year, and then to the rate rows of those IDs
                            // in the same year. LIKE without % matches whole values, ignoring
                            // ASCII case.
                            var rates = dbConn.Query<PerDiemDestinationRate>("select distinct destinationid, city, county from PERDIEM_DESTINATION_RATE where destinationid in (select distinct destinationid from PERDIEM_DESTINATION_ZIP where zip in (select zip from usps where (city like ? or county like ?)) and fiscalyear = ?) and fiscalyear = ? order by city", partialName, partialName, fYear, fYear);

                            return rates;
                        }
                        
                    case 2:
                        {
                            // Two tokens are tried two ways: the first as city or county with the
                            // second as state, or both joined with a space as one name. "Santa Fe"
                            // thus tries Santa in a state like Fe, or Santa Fe in any state. This
                            // reads only usps, with no fiscal-year filter, so only city, county
                            // and state are filled.
                            var rates = dbConn.Query<PerDiemDestinationRate>("select distinct city, county, state from usps where ((city like ? or county like ?) and state like ?) or (city like ? or county like ?)", possibles[0], possibles[0], possibles[1], possibles[0] + " " + possibles[1], possibles[0] + " " + possibles[1]);
                            return rates;
                        }
                    case 3:
                        {
                            // Three tokens: the first two joined form the name and the third is
                            // the state, e.g. "Santa Fe NM" looks for Santa Fe in NM. Four or more
                            // tokens return an empty list.
                            var rates = dbConn.Query<PerDiemDestinationRate>("select distinct city, county, state from usps where (city like ? or county like ?) and state like ?", possibles[0] + " " + possibles[1], possibles[0] + " " + possibles[1], possibles[2]);
                            return rates;
                        }
                    default: return new List<PerDiemDestinationRate>();
                }
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return new List<PerDiemDestinationRate>();
            }
        }

        /// <summary>
        /// Free-text search over the rate table for one fiscal year, choosing a query by token
        /// count. Depending on the branch, results get display labels, the DC-area state rewrite
        /// and removal of repeated rows.
        /// </summary>
        public List<PerDiemDestinationRate> GetPartialCity(string fYear, string partialName)
        {
            //first split state code from other info
            string[] possibles = partialName.Split(new[] { ",", " " }, StringSplitOptions.RemoveEmptyEntries);
            var possibleLen = possibles.Length;
            try
            {
                switch (possibleLen)
                {
                    case 1:
                        {
                            // One token: partialName itself is the pattern for city or county,
                            // with results ordered by city and then state.
                            var rates = dbConn.Query<PerDiemDestinationRate>("select distinct city, county, state, DestinationID from perdiem_destination_rate where (city like ? or county like ?) and FiscalYear = ? order by city, state", partialName, partialName, fYear);

                            foreach (var chunk in rates)
                            {
                                chunk.CityState = chunk.City + ", " + chunk.State;
                                if (chunk.City == "Standard Rate")
                                {
                                    chunk.CityState = chunk.City;
                                }
                                // State becomes "DC" after CityState was built, so the label still
                                // shows the stored state while the key below uses DC. All rows of
                                // the DC-area county with the same City then share one key, and
                                // only the first survives.
                                if (chunk.County == "DC and adjacent VA and MD counties and cities") //address the issue of washingotn dc being unable to intall by city state
                                {
                                    chunk.State = "DC";
                                }
                            }
                            var distict = new List<PerDiemDestinationRate>();//remove all duplicates
                            if (rates != null && rates.Count > 0)
                            {
                                CityStateCounty chunk = new CityStateCounty();
                                var chunkId = new List<string>();
                                var counter = 0; //used to make sure its not the first item(standard rate) because that is the only not included
                                foreach (var chunk2 in rates)
                                {
                                    var found = false;
                                    var testValue = chunk2.City + " - " + chunk2.State;
                                    if (chunkId.Contains(testValue))
                                    {
                                        found = true;
                                    }
                                    var a = chunkId.FirstOrDefault(stringToCheck => stringToCheck.Contains("Standard Rate")); //if greater than 1 eliminate the second standard
                                    if (counter >= 1 && !(a is null))
                                    {
                                        if (chunk2.City == "Standard Rate")
                                        {
                                            found = true;
                                        }
                                    }
                                    if (!found)
                                    {
                                        distict.Add(chunk2);
                                    }
                                    chunkId.Add(chunk2.City + " - " + chunk2.State);
                                    counter++;
                                }
                            }
                            else
                            {
                                distict = rates;
                            }
                            return distict;
                        }
                    case 2:
                        {
                            // Two tokens: the first as city with the second as state, or both
                            // joined as one city name. Unlike case 1, county is not searched.
                            var rates = dbConn.Query<PerDiemDestinationRate>("select distinct city, county, state, DestinationID from perdiem_destination_rate where ((city like ? and state like ?) or (city like ?)) and FiscalYear = ? order by city, state", possibles[0], possibles[1], possibles[0] + " " + possibles[1], fYear);
                            foreach (var chunk in rates)
                            {
                                chunk.CityState = chunk.City + ", " + chunk.State;
                                // Here the label drops the state when State is "NA", whereas case
                                // 1 tests City for "Standard Rate".
                                if (chunk.State == "NA")
                                {
                                    chunk.CityState = chunk.City;
                                }
                                if (chunk.County == "DC and adjacent VA and MD counties and cities") //address the issue of washingotn dc being unable to intall by city state
                                {
                                    chunk.State = "DC";
                                }
                            }
                            var distict = new List<PerDiemDestinationRate>();//remove all duplicates
                            if (rates != null && rates.Count > 0)
                            {
                                CityStateCounty chunk = new CityStateCounty();
                                var chunkId = new List<string>();
                                var counter = 0;
                                foreach (var chunk2 in rates)
                                {
                                    var found = false;
                                    var testValue = chunk2.City + " - " + chunk2.State;
                                    if (chunkId.Contains(testValue))
                                    {
                                        found = true;
                                    }
                                    var a = chunkId.FirstOrDefault(stringToCheck => stringToCheck.Contains("Standard Rate"));
                                    if (counter >= 1 && !(a is null))
                                    {
                                        if (chunk2.City == "Standard Rate")
                                        {
                                            found = true;
                                        }
                                    }
                                    if (!found)
                                    {
                                        distict.Add(chunk2);
                                    }
                                    chunkId.Add(chunk2.City + " - " + chunk2.State);
                                    counter++;
                                }
                            }
                            else
                            {
                                distict = rates;
                            }

                            return distict;
                        }
                    case 3:
                        {
                            // Three tokens: the first two form the city and the third the state,
                            // or all three joined form the city. Results are labelled but not
                            // deduplicated and get no DC rewrite.
                            var rates = dbConn.Query<PerDiemDestinationRate>("select distinct city, county, state, DestinationID from perdiem_destination_rate where ((city like ? and state like ?) or (city like ?)) and FiscalYear = ? order by city, state", possibles[0] + " " + possibles[1], possibles[2], possibles[0] + " " + possibles[1] + " " + possibles[2], fYear);
                            foreach (var chunk in rates)
                            {
                                chunk.CityState = chunk.City + ", " + chunk.State;
                                if (chunk.State == "NA")
                                {
                                    chunk.CityState = chunk.City;
                                }
                            }
                            return rates;
                        }
                    default: return new List<PerDiemDestinationRate>(); //empty 
                }
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return new List<PerDiemDestinationRate>();
            }
        }

        /// <summary>
        /// Free-text search that starts from up to 50 USPS places and maps each one to the first
        /// rate row covering its ZIP and state in the fiscal year. The matches are then
        /// deduplicated, labelled and given the DC rewrite, and the standard-rate row is moved
        /// first.
        /// </summary>
        public List<PerDiemDestinationRate> GetPartialCityUSPS2(string fYear, string partialName)
        {
            List<PerDiemDestinationRate> rates;
            //first split state code from other info
            List<PerDiemDestinationRate> partialMatches = new List<PerDiemDestinationRate>();
            string[] possibles = partialName.Split(new[] { ",", " " }, StringSplitOptions.RemoveEmptyEntries);
            // Periods and right single quotation marks are removed from each token, e.g. "St.
            // Louis" becomes "St" and "Louis", later joined as "St Louis". Case 1 uses the raw
            // partialName, so this affects only cases 2 to 4.
            possibles = possibles.Select(x => x.Replace(".", string.Empty).Replace("’", string.Empty)).ToArray();
            var possibleLen = possibles.Length;
            try
            {
                switch (possibleLen)
                {
                    case 1:
                        {
                            // limit 50 caps both the places returned and the number of per-place
                            // rate queries below. The cut is applied after ordering by city and
                            // state.
                            var places = dbConn.Query<CityStateCounty>("select distinct city, county, state, zip from usps where city like ? order by city, state limit 50", partialName);
                            var finalList = new List<CityStateCounty>();
                            var finalListCheck = new List<string>();
                            foreach (var place in places)
                            {
                                // Runs one rate query per place and keeps only its first row, so a
                                // ZIP spanning several destinations contributes one row. The
                                // r.State filter keeps a rate row only when its State equals the
                                // place's state.
                                rates = dbConn.Query<PerDiemDestinationRate>("select * from perdiem_destination_zip p join perdiem_destination_rate r on p.DestinationID=r.DestinationID and p.FiscalYear=r.FiscalYear where p.Zip=? and r.State=? and p.FiscalYear=?", place.Zip, place.State, fYear);
                                if (rates.Count > 0)
                                {
                                    partialMatches.Add(rates[0]);
                                }
                            }


                            // Deduplicates by "City - State" as in GetDestinationByPartialZip:
                            // later rows with a seen key are dropped, and so is any Standard Rate
                            // row after one has been seen.
                            var distict = new List<PerDiemDestinationRate>();//remove all duplicates
                            if (partialMatches != null && partialMatches.Count > 0)
                            {
                                CityStateCounty chunk = new CityStateCounty();
                                var chunkId = new List<string>();
                                var counter = 0;
                                foreach (var chunk2 in partialMatches)
                                {
                                    var found = false;
                                    var testValue = chunk2.City + " - " + chunk2.State;
                                    if (chunkId.Contains(testValue))
                                    {
                                        found = true;
                                    }
                                    var a = chunkId.FirstOrDefault(stringToCheck => stringToCheck.Contains("Standard Rate"));
                                    if (counter >= 1 && !(a is null))
                                    {
                                        if (chunk2.City == "Standard Rate")
                                        {
                                            found = true;
                                        }
                                    }
                                    if (!found)
                                    {
                                        distict.Add(chunk2);
                                    }
                                    chunkId.Add(chunk2.City + " - " + chunk2.State);
                                    counter++;
                                }
                            }
                            else
                            {
                                distict = partialMatches;
                            }

                            int value = 0;
                            int ind = 0;
                            // This pass runs after deduplication, so the DC rewrite changes State
                            // and CityState for display only and no longer merges rows. value
                            // records the index of the last Standard Rate row and stays 0 if there
                            // is none.
                            foreach (var chunk in distict)
                            {
                                chunk.CityState = chunk.City + ", " + chunk.State;
                                if (chunk.City == "Standard Rate")
                                {
                                    chunk.CityState = chunk.City;
                                    value = ind;
                                }
                                if (chunk.County == "DC and adjacent VA and MD counties and cities") //address the issue of washingotn dc being unable to intall by city state
                                {
                                    chunk.State = "DC";
                                    chunk.CityState = chunk.City + ", " + chunk.State;
                                }
                                ind = ind + 1;
                            }
                            // Case 1 has no empty check, so with no matches distict[value] throws
                            // and the catch returns an empty list.
                            PerDiemDestinationRate Item = distict[value];
                            // remove from the current location
                            distict.RemoveAt(value);

                            // insert at the desired place
                            distict.Insert(0, Item);

                            return distict;
                        }

                    case 2:
                        {
                            // Two tokens: the first as city with the second as state, or both
                            // joined as one city name.
                            var places = dbConn.Query<CityStateCounty>("select distinct city, county, state, zip from usps where (city like ? and state like ?) or (city like ?) order by city, state limit 50", possibles[0], possibles[1], possibles[0] + " " + possibles[1]);
                            foreach (var value in places)
                            {
                                // p.FiscalYear and r.FiscalYear are equal through the join
                                // condition, so filtering on either gives the same rows.
                                rates = dbConn.Query<PerDiemDestinationRate>("select * from perdiem_destination_zip p join perdiem_destination_rate r on p.DestinationID=r.DestinationID and p.FiscalYear=r.FiscalYear where p.Zip=? and r.State=? and r.FiscalYear=?", value.Zip, value.State, fYear);
                                if (rates.Count > 0)
                                {
                                    partialMatches.Add(rates[0]);
                                }
                            }

                            var distict = new List<PerDiemDestinationRate>();//remove all duplicates
                            if (partialMatches != null && partialMatches.Count > 0)
                            {
                                CityStateCounty chunk = new CityStateCounty();
                                var chunkId = new List<string>();
                                var counter = 0;
                                foreach (var chunk2 in partialMatches)
                                {
                                    var found = false;
                                    var testValue = chunk2.City + " - " + chunk2.State;
                                    if (chunkId.Contains(testValue))
                                    {
                                        found = true;
                                    }
                                    var a = chunkId.FirstOrDefault(stringToCheck => stringToCheck.Contains("Standard Rate"));
                                    if (counter >= 1 && !(a is null))
                                    {
                                        if (chunk2.City == "Standard Rate")
                                        {
                                            found = true;
                                        }
                                    }
                                    if (!found)
                                    {
                                        distict.Add(chunk2);
                                    }
                                    chunkId.Add(chunk2.City + " - " + chunk2.State);
                                    counter++;
                                }
                            }
                            else
                            {
                                distict = partialMatches;
                            }
                            // Cases 2 and 3 skip the labelling and the move when nothing matched,
                            // and return the empty list directly.
                            if (distict != null && distict.Count > 0)
                            {
                                int value = 0;
                                int ind = 0;
                                PerDiemDestinationRate Item;
                                foreach (var chunk in distict)
                                {
                                    chunk.CityState = chunk.City + ", " + chunk.State;
                                    if (chunk.City == "Standard Rate")
                                    {
                                        chunk.CityState = chunk.City;
                                        value = ind;
                                    }
                                    if (chunk.County == "DC and adjacent VA and MD counties and cities") //address the issue of washingotn dc being unable to intall by city state
                                    {
                                        chunk.State = "DC";
                                        chunk.CityState = chunk.City + ", " + chunk.State;
                                    }
                                    ind = ind + 1;
                                }

                                Item = distict[value];
                                // remove from the current location
                                distict.RemoveAt(value);
                                distict.Insert(0, Item);
                            }
                            return distict;
                        }
                    case 3:
                        {
                            // Three tokens: the first two joined as city with the third as state,
                            // or all three joined as city.
                            var places = dbConn.Query<CityStateCounty>("select distinct city, county, state, zip from usps where (city like ? and state like ?) or (city like ?) order by city, state limit 50", possibles[0] + " " + possibles[1], possibles[2], possibles[0] + " " + possibles[1] + " " + possibles[2]);
                            foreach (var value in places)
                            {
                                rates = dbConn.Query<PerDiemDestinationRate>("select * from perdiem_destination_zip p join perdiem_destination_rate r on p.DestinationID=r.DestinationID and p.FiscalYear=r.FiscalYear where p.Zip=? and r.State=? and r.FiscalYear=?", value.Zip, value.State, fYear);
                                if (rates.Count > 0)
                                {
                                    partialMatches.Add(rates[0]);
                                }
                            }

                            var distict = new List<PerDiemDestinationRate>();//remove all duplicates
                            if (partialMatches != null && partialMatches.Count > 0)
                            {
                                CityStateCounty chunk = new CityStateCounty();
                                var chunkId = new List<string>();
                                var counter = 0;
                                foreach (var chunk2 in partialMatches)
                                {
                                    var found = false;
                                    var testValue = chunk2.City + " - " + chunk2.State;
                                    if (chunkId.Contains(testValue))
                                    {
                                        found = true;
                                    }
                                    var a = chunkId.FirstOrDefault(stringToCheck => stringToCheck.Contains("Standard Rate"));
                                    if (counter >= 1 && !(a is null))
                                    {
                                        if (chunk2.City == "Standard Rate")
                                        {
                                            found = true;
                                        }
                                    }
                                    if (!found)
                                    {
                                        distict.Add(chunk2);
                                    }
                                    chunkId.Add(chunk2.City + " - " + chunk2.State);
                                    counter++;
                                }
                            }
                            else
                            {
                                distict = partialMatches;
                            }

                            if (distict != null && distict.Count > 0)
                            {
                                int value = 0;
                                int ind = 0;
                                PerDiemDestinationRate Item;
                                foreach (var chunk in distict)
                                {
                                    chunk.CityState = chunk.City + ", " + chunk.State;
                                    if (chunk.City == "Standard Rate")
                                    {
                                        chunk.CityState = chunk.City;
                                        value = ind;
                                    }
                                    if (chunk.County == "DC and adjacent VA and MD counties and cities") //address the issue of washingotn dc being unable to intall by city state
                                    {
                                        chunk.State = "DC";
                                        chunk.CityState = chunk.City + ", " + chunk.State;
                                    }
                                    ind = ind + 1;
                                }

                                Item = distict[value];
                                // remove from the current location
                                distict.RemoveAt(value);
                                distict.Insert(0, Item);
                            }

                            return distict;
                        }
                    case 4:
                        {
                            // Four tokens: the first three joined as city with the fourth as
                            // state, or all four joined as city. Five or more tokens return an
                            // empty list.
                            var places = dbConn.Query<CityStateCounty>("select distinct city, county, state, zip from usps where (city like ? and state like ?) or (city like ?) order by city, state limit 50", possibles[0] + " " + possibles[1] + " " + possibles[2], possibles[3], possibles[0] + " " + possibles[1] + " " + possibles[2] + " " + possibles[3]);
                            foreach (var place in places)
                            {
                                rates = dbConn.Query<PerDiemDestinationRate>("select * from perdiem_destination_zip p join perdiem_destination_rate r on p.DestinationID=r.DestinationID and p.FiscalYear=r.FiscalYear where p.Zip=? and r.State=? and r.FiscalYear=?", place.Zip, place.State, fYear);
                                if (rates.Count > 0)
                                {
                                    partialMatches.Add(rates[0]);
                                }
                            }

                            var distict = new List<PerDiemDestinationRate>();//remove all duplicates
                            if (partialMatches != null && partialMatches.Count > 0)
                            {
                                CityStateCounty chunk = new CityStateCounty();
                                var chunkId = new List<string>();
                                var counter = 0;
                                foreach (var chunk2 in partialMatches)
                                {
                                    var found = false;
                                    var testValue = chunk2.City + " - " + chunk2.State;
                                    if (chunkId.Contains(testValue))
                                    {
                                        found = true;
                                    }
                                    var a = chunkId.FirstOrDefault(stringToCheck => stringToCheck.Contains("Standard Rate"));
                                    if (counter >= 1 && !(a is null))
                                    {
                                        if (chunk2.City == "Standard Rate")
                                        {
                                            found = true;
                                        }
                                    }
                                    if (!found)
                                    {
                                        distict.Add(chunk2);
                                    }
                                    chunkId.Add(chunk2.City + " - " + chunk2.State);
                                    counter++;
                                }
                            }
                            else
                            {
                                distict = partialMatches;
                            }
                            int value = 0;
                            int ind = 0;
                            foreach (var chunk in distict)
                            {
                                chunk.CityState = chunk.City + ", " + chunk.State;
                                if (chunk.City == "Standard Rate")
                                {
                                    chunk.CityState = chunk.City;
                                    value = ind;
                                }
                                if (chunk.County == "DC and adjacent VA and MD counties and cities") //address the issue of washingotn dc being unable to intall by city state
                                {
                                    chunk.State = "DC";
                                    chunk.CityState = chunk.City + ", " + chunk.State;
                                }
                                ind = ind + 1;
                            }
                            // Like case 1, this has no empty check, so no matches end in the
                            // catch's empty list.
                            PerDiemDestinationRate Item = distict[value];
                            // remove from the current location
                            distict.RemoveAt(value);

                            // insert at the desired place
                            distict.Insert(0, Item);

                            return distict;
                        }
                    default: return new List<PerDiemDestinationRate>(); //empty 
                }
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return new List<PerDiemDestinationRate>();
            }
        }

        /// <summary>
        /// Returns the meals-and-incidentals breakdown row whose Total equals the given text for
        /// the fiscal year. The first match is returned, and no match gives null through the catch.
        /// </summary>
        public MIEBreakdown GetMIEBreakdown(string fYear, string total)
        {
            try
            {
                var value = dbConn.Query<MIEBreakdown>("SELECT * FROM mie_breakdown WHERE FiscalYear = ? AND Total = ?", fYear, total);
                return value[0];
            }
            catch (Exception ex)
            {
                StatusMessage = string.Format("Error: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Transaction control on the shared connection: work run between BeginTransaction and
        /// Commit is applied together, and Rollback discards it. The load methods below catch
        /// nothing, so a caller can roll back when one of them throws.
        /// </summary>
        public void BeginTransaction()
        {
            dbConn.BeginTransaction();
        }
        public void Rollback()
        {
            dbConn.Rollback();
        }
        public void Commit()
        {
            dbConn.Commit();
        }

        /// <summary>
        /// Removes one fiscal year from all three year-scoped tables. usps has no fiscal year and
        /// is cleared separately by DeleteUSPS. Failures propagate.
        /// </summary>
        public void DeleteFiscalYear(string fYear)
        {
            dbConn.Execute("DELETE FROM perdiem_destination_rate WHERE fiscalyear = ?", fYear);
            dbConn.Execute("DELETE FROM perdiem_destination_zip WHERE fiscalyear = ?", fYear);
            dbConn.Execute("DELETE FROM mie_breakdown WHERE fiscalyear = ?", fYear);
        }

        public void DeleteUSPS()
        {
            dbConn.Execute("DELETE FROM usps");
        }

        public void InsertRate(PerDiemDestinationRate rate)
        {
            // A positional insert: the arguments must stay in the same order as the column list,
            // one per placeholder, eighteen in all.
            dbConn.Execute("INSERT INTO perdiem_destination_rate (DestinationID, FiscalYear, Jan, Feb, Mar, Apr, May, Jun, Jul, Aug, Sep, Oct, Nov, Dec, Meals, City, State, County) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
           rate.DestinationID, rate.FiscalYear, rate.Jan, rate.Feb, rate.Mar, rate.Apr, rate.May, rate.Jun, rate.Jul, rate.Aug, rate.Sep, rate.Oct, rate.Nov, rate.Dec, rate.Meals, rate.City, rate.State, rate.County);
        }

        public void UpdateStandardRates(string fyear)
        {
            dbConn.Execute("DELETE FROM perdiem_destination_rate WHERE city=? AND fiscalyear = ? AND state !=''", "Standard Rate", "Standard Rate", fyear);
            // There is no fiscal-year filter, so the Standard Rate rows of every year get this
            // county text.
            dbConn.Execute("UPDATE perdiem_destination_rate set County=? WHERE city=?", "Applies for all locations without specified rates", "Standard Rate");
            // This must run before the rename on the next line, because it finds the DC rows by
            // City "District of Columbia", which the rename replaces with Washington. The
            // resulting County and City are the exact strings the search methods test for to
            // handle the DC-area rows.
            dbConn.Execute("UPDATE perdiem_destination_rate set County=? WHERE City=?", "DC and adjacent VA and MD counties and cities", "District of Columbia");
            dbConn.Execute("UPDATE perdiem_destination_rate set City=? WHERE City=?", "Washington", "District of Columbia");
            
        }

        public void InsertZIP(PerDiemDestinationZip zip)
        {
            // Several rows may share a ZIP within a fiscal year, which is why lookups by ZIP take
            // either the first row or the largest destination ID.
            dbConn.Execute("INSERT INTO perdiem_destination_zip (DestinationID, Zip, FiscalYear, State) VALUES (?, ?, ?, ?)",
            zip.DestinationID, zip.Zip, zip.FiscalYear, zip.State);
        }

        public void InsertMIE(MIEBreakdown mie)
        {
            // GetMIEBreakdown later finds this row by FiscalYear and Total.
            dbConn.Execute("INSERT INTO mie_breakdown (FiscalYear, Total, Breakfast, Lunch, Dinner, Incidental, FirstLastDay) VALUES (?, ?, ?, ?, ?, ?, ?)",
            mie.FiscalYear, mie.Total, mie.Breakfast, mie.Lunch, mie.Dinner, mie.Incidental, mie.FirstLastDay);
        }

        public void InsertSession()
        {
            // Each call adds one row to emptytable, so GetSession counts the calls made against
            // this database file.
            dbConn.Execute("INSERT INTO emptytable (Field1) VALUES (?)", 1);
        }
        public int GetSession()
        {
            // Returns the number of rows in emptytable, or 0 when the table is empty.
            var allSessions = dbConn.Query<int>("SELECT * FROM emptytable;");
            if (allSessions.Count > 0)
            {
                return allSessions.Count;
            }
            return 0;
        }

        public void InsertUSPS(USPS usps)
        {
            // The search methods match the City, County and State columns and use Zip to reach
            // perdiem_destination_zip.
            dbConn.Execute("INSERT INTO usps (Zip, City, County, State) VALUES (?, ?, ?, ?)",
            usps.Zip, usps.City, usps.County, usps.State);
        }

    }
}
