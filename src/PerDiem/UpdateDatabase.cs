using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// Pulls GALVIVO tables into the local repository one fiscal year at a time. Each year's deletes
    /// and inserts run inside one transaction, so a year is either fully replaced or left as it
    /// was.
    /// </summary>
    public static class UpdateDatabase
    {
        /// <summary>
        /// Inserts one PerDiemDestinationRate per returned row, tagged with fYear so
        /// DeleteFiscalYear can later remove them. When Data is null the call's error is thrown.
        /// </summary>
        async static Task UpdateRatesByFY(string fYear)
        {
            try
            {
                //GET GALVIVO API DATA
                APIReturn returnObj = await PerDiemAPI.GetLodging(fYear);

                //if not null then parse data
                if (returnObj.Data != null)
                {
                    List<PerDiemDestinationRateGALVIVO> returnedData = JsonConvert.DeserializeObject<List<PerDiemDestinationRateGALVIVO>>(returnObj.Data);
                    foreach (PerDiemDestinationRateGALVIVO item in returnedData)
                    {
                        App.PerDiemRepo.InsertRate(new PerDiemDestinationRate
                        {
                            FiscalYear = fYear,
                            DestinationID = item.DID,
                            City = item.City,
                            State = item.State,
                            County = item.County,
                            Meals = item.Meals,
                            Jan = item.Jan,
                            Feb = item.Feb,
                            Mar = item.Mar,
                            Apr = item.Apr,
                            May = item.May,
                            Jun = item.Jun,
                            Jul = item.Jul,
                            Aug = item.Aug,
                            Sep = item.Sep,
                            Oct = item.Oct,
                            Nov = item.Nov,
                            Dec = item.Dec
                        });
                    }
                }
                else
                {
                    throw new HttpRequestException(returnObj.Error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown on the app's main page, since a page that is never shown
                // holds its alert back, then rethrown so the caller rolls back the year's
                // transaction.
                Page n = Application.Current.MainPage;
                await n.DisplayAlert("ERROR", ex.Message, "OK");
                throw;
            }
        }

        /// <summary>
        /// Inserts destination ZIPs for fYear, left-padding each code to five digits.
        /// </summary>
        async static Task UpdateZIPSByFY(string fYear)
        {
            try
            {
                //GET GALVIVO API DATA
                APIReturn returnObj = await PerDiemAPI.GetDestinationZIPs(fYear);

                //if not null then parse data
                if (returnObj.Data != null)
                {
                    List<PerDiemDestinationZipGALVIVO> returnedData = JsonConvert.DeserializeObject<List<PerDiemDestinationZipGALVIVO>>(returnObj.Data);
                    foreach (PerDiemDestinationZipGALVIVO item in returnedData)
                    {
                        //FORMAT ZIPCODE
                        App.PerDiemRepo.InsertZIP(new PerDiemDestinationZip
                        {
                            DestinationID = item.DID,
                            Zip = new string('0', 5 - item.Zip.Length) + item.Zip,
                            State = item.ST,
                            FiscalYear = fYear
                        });
                    }
                }
                else
                {
                    throw new HttpRequestException(returnObj.Error);
                }
            }
            catch (Exception ex)
            {
                Page n = Application.Current.MainPage;
                await n.DisplayAlert("ERROR", ex.Message, "OK");
                throw;
            }
        }

        /// <summary>
        /// Inserts the meals and incidentals breakdown rows for fYear.
        /// </summary>
        async static Task UpdateMIEByFY(string fYear)
        {
            try
            {
                //GET GALVIVO API DATA
                APIReturn returnObj = await PerDiemAPI.GetMIE(fYear);

                //if not null then parse data
                if (returnObj.Data != null)
                {
                    // The feed's key carries a trailing space, so it is trimmed to "FirstLastDay"
                    // to match the MIEBreakdownGALVIVO property name during deserialization.
                    string json = returnObj.Data.Replace("FirstLastDay ", "FirstLastDay");
                    List<MIEBreakdownGALVIVO> returnedData = JsonConvert.DeserializeObject<List<MIEBreakdownGALVIVO>>(json);
                    foreach (MIEBreakdownGALVIVO item in returnedData)
                    {
                        App.PerDiemRepo.InsertMIE(new MIEBreakdown
                        {
                            FiscalYear = fYear,
                            Total = item.total,
                            Breakfast = item.breakfast,
                            Lunch = item.lunch,
                            Dinner = item.dinner,
                            Incidental = item.incidental,
                            FirstLastDay = item.FirstLastDay
                        });
                    }
                }
                else
                {
                    throw new HttpRequestException(returnObj.Error);
                }
            }
            catch (Exception ex)
            {
                Page n = Application.Current.MainPage;
                await n.DisplayAlert("ERROR", ex.Message, "OK");
                throw;
            }
        }

        /// <summary>
        /// Reloads the year-independent USPS ZIP list, padding codes to five digits as with
        /// destination ZIPs.
        /// </summary>
        async static Task UpdateUSPS()
        {
            try
            {
                //GET GALVIVO API DATA
                APIReturn returnObj = await PerDiemAPI.GetUSPS();

                //if not null then parse data
                if (returnObj.Data != null)
                {
                    List<USPSGSA> returnedData = JsonConvert.DeserializeObject<List<USPSGSA>>(returnObj.Data);
                    foreach (USPSGSA item in returnedData)
                    {
                        //FORMAT ZIPCODE
                        App.PerDiemRepo.InsertUSPS(new USPS
                        {
                            Zip = new string('0', 5 - item.zip.Length) + item.zip,
                            City = item.cty,
                            County = item.cnty,
                            State = item.st
                        });
                    }
                }
                else
                {
                    throw new HttpRequestException(returnObj.Error);
                }
            }
            catch (Exception ex)
            {
                Page n = Application.Current.MainPage;
                await n.DisplayAlert("ERROR", ex.Message, "OK");
                throw;
            }
        }

        /// <summary>
        /// Awaits the page's progress update so the bar advances before the next download starts.
        /// </summary>
        public async static Task Increment(float progress, LoadDataPage loadPage)
        {
            await loadPage.SetProgressAsync(progress);
        }

        //UPDATE LOCAL DATABASE
        public async static Task GetLatestData(string latestFiscalYear, LoadDataPage loadPage = null)
        {
            // Each year advances the bar by six increments of 0.083, about 0.5 per year; two
            // missing years bring it to 0.996.
            float progress = 0.0f;
            float increment = 0.083f;

            // Both years must parse as short; a non-numeric value throws before any transaction
            // begins.
            short latestFY = Int16.Parse(latestFiscalYear);

            short localFY = Int16.Parse(App.LatestLocalFiscalYear);
            
            // Covers only years newer than the local copy. When localFY already equals latestFY,
            // the loop body never runs.
            for (int fYear = localFY + 1; fYear <= latestFY; fYear++)
            {
                if (loadPage != null)
                {
                    //First Increment
                    progress += increment;
                    // Advances the bar once before the year's work starts, so the page shows
                    // movement before the first download.
                    await Increment(progress, loadPage);
                    
                    // Every delete and insert for this year shares one transaction, so an
                    // exception reaching the catch undoes them all.
                    try
                    {
                        //BEGIN TRANSACTION
                        App.PerDiemRepo.BeginTransaction();

                        //CLEAR FISCAL YEAR DATA (RATES,ZIPS,MIE)
                        App.PerDiemRepo.DeleteFiscalYear(fYear.ToString());

                        //CLEAR USPS DATA
                        App.PerDiemRepo.DeleteUSPS();

                        //GET GALVIVO API DATA (AND SUBMIT TO LOCAL DB)
                        await UpdateRatesByFY(fYear.ToString());

                        //Next Increment
                        progress += increment;
                        // Advances the bar after the lodging rates are inserted.
                        await Increment(progress, loadPage);
                        
                        await UpdateZIPSByFY(fYear.ToString());

                        //Next Increment
                        progress += increment;
                        // Advances the bar after the destination ZIPs are inserted.
                        await Increment(progress, loadPage);

                        await UpdateMIEByFY(fYear.ToString());

                        //Next Increment
                        progress += increment;
                        // Advances the bar after the meals and incidentals rows are inserted.
                        await Increment(progress, loadPage);

                        //BREAK OUT STANDARD RATES
                        App.PerDiemRepo.UpdateStandardRates(fYear.ToString());

                        //Next Increment
                        progress += increment;
                        // Advances the bar after the standard rates are broken out.
                        await Increment(progress, loadPage);

                        //RELOAD USPS DATA (AND SUBMIT TO LOCAL DB)
                        await UpdateUSPS();

                        //Next Increment
                        progress += increment;
                        // Advances the final step for this year after the USPS list is reloaded.
                        await Increment(progress, loadPage);

                        //COMMIT
                        App.PerDiemRepo.Commit();

                        //REPLACE VALUES AFTER COMMIT
                        App.LatestLocalFiscalYear = App.PerDiemRepo.LatestLocalFiscalYear();
                    }
                    catch (Exception)
                    {
                        //IF ERROR THEN UNDO SQL DB
                        App.PerDiemRepo.Rollback();
                        // Later years wait for the next update, so none is stored past a
                        // missing one.
                        break;
                    }
                }
                else
                {
                    // This branch runs the same ordered steps as the branch above, without
                    // progress updates, for callers that pass no page.
                    try
                    {
                        //BEGIN TRANSACTION
                        App.PerDiemRepo.BeginTransaction();

                        //CLEAR FISCAL YEAR DATA (RATES,ZIPS,MIE)
                        App.PerDiemRepo.DeleteFiscalYear(fYear.ToString());

                        //CLEAR USPS DATA
                        App.PerDiemRepo.DeleteUSPS();

                        //GET GALVIVO API DATA (AND SUBMIT TO LOCAL DB)
                        await UpdateRatesByFY(fYear.ToString());

                        // Runs after the rates for this year are inserted, matching the order used
                        // in the progress branch.
                        await UpdateZIPSByFY(fYear.ToString());

                        // UpdateStandardRates runs after this call, so rates, ZIPs and the meals
                        // breakdown for the year are all inserted before it.
                        await UpdateMIEByFY(fYear.ToString());

                        //BREAK OUT STANDARD RATES
                        App.PerDiemRepo.UpdateStandardRates(fYear.ToString());

                        //RELOAD USPS DATA (AND SUBMIT TO LOCAL DB)
                        await UpdateUSPS();

                        //COMMIT
                        App.PerDiemRepo.Commit();

                        //REPLACE VALUES AFTER COMMIT
                        App.LatestLocalFiscalYear = App.PerDiemRepo.LatestLocalFiscalYear();
                    }
                    catch (Exception)
                    {
                        //IF ERROR THEN UNDO SQL DB
                        App.PerDiemRepo.Rollback();
                        // Later years wait for the next update, so none is stored past a
                        // missing one.
                        break;
                    }
                }
            }
        }
    }
}
