/*
 * Builds per diem report emails for three kinds of lookup (a single month, a date range and a
 * fiscal year) and hands each one to the device's mail composer through Xamarin.Essentials. Each
 * report method reads precomputed values from the UseLocationPage object it is given and appends
 * HTML fragments to one string. On Android the body holds only a short note, and the details go
 * into a PDF that PDFGenerate writes into the app cache directory before it is attached. On every
 * other platform the full set of tables is written inline and nothing is attached. SendEmail is
 * separate: it sends a given HTML body straight over SMTP without the composer, and none of the
 * report methods call it.
 */
using System;
using System.Net;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms;
using System.IO;

namespace PerDiem
{
    /// <summary>
    /// Holds no fields, so an instance carries no state between calls; each method builds and sends
    /// its own message from its argument alone.
    /// </summary>
    public class EmailGenerate
    {

        public EmailGenerate()
        {

        }

        //Monthly Email Body:  METHOD 2, DEVICE EMAIL APP
        //***************************************************************************
        public void GenerateEmailBody_Monthly_Method2(UseLocationPage data)
        {
            // The heading is shared by both branches below; everything after it is appended only
            // on the branch that matches the platform.
            string body = "<h3>Per Diem Monthly Report</h3>";

            // This is an exact, case-sensitive comparison with the platform name: only Android
            // gets the short note and a PDF, while iOS and any other value fall through to the
            // inline HTML tables.
            if (Device.RuntimePlatform == "Android")
            {
                body += "<p>Please refer to the PDF attachment in this email with details on this report.</p>";
            }
            else
            {
                // header
                body += "<p>Here are the results of your recent per diem mobile app lookup:</p>";

                // locationpdf and monthlabelpdf are inserted as they are, and the same two values
                // also make up the subject line further down.
                body += "<p><b>Location:</b> " + data.locationpdf + "</p>";
                body += "<p><b>When:</b> " + data.monthlabelpdf + "</p>";

                //lodging and M&IE (full and first/last day)

                body += "<table style=\"border-collapse:collapse\" border=\"1\" cellpadding=\"3\"><tr><td>Lodging</td><td>M&IE (Full Rate)</td><td>M&IE (First and Last Day)</td></tr>";
                // Lodging and Meals are strings copied in unchanged after a dollar sign, so any
                // formatting they carry or lack shows as it is; only the breakdown's last row
                // below is reformatted.
                body += "<tr><td>$" + data.LodgingMealspdf.Lodging + "</td>";
                body += "<td>$" + data.LodgingMealspdf.Meals + "</td>";
                // The first and last day rate is 75% of the full M&IE rate, parsed as a 16-bit
                // integer and multiplied as a double: Meals "66" gives 49.5, printed as "49.5"
                // with no trailing zero, and "64" gives "48". A Meals string with a decimal point
                // or any non-digit makes Int16.Parse throw FormatException, and a value above
                // 32767 throws OverflowException.
                body += "<td>$" + (Int16.Parse(data.LodgingMealspdf.Meals) * .75).ToString() + "</td></tr>";
                body += "</table>";

                //M&IE Allowance breakdown table
                decimal firstlast_day_breakdown_M = Convert.ToDecimal(data.breakdownpdf.FirstLastDay.ToString());
                // Breakfast, lunch, dinner, incidentals and total are printed with whatever text
                // their ToString gives, whereas the first and last day value is first
                // round-tripped through a string into a decimal so it can take the "n" format.
                body += "<p><b>M&IE Allowance Breakdown</b></p>";
                body += "<table style=\"border-collapse:collapse\" border=\"1\" cellpadding=\"3\"><tr><td>Breakfast</td><td>$" + data.breakdownpdf.Breakfast + "</td></tr>";
                body += "<tr><td>Lunch</td><td>$" + data.breakdownpdf.Lunch + "</td></tr>";
                body += "<tr><td>Dinner</td><td>$" + data.breakdownpdf.Dinner + "</td></tr>";
                body += "<tr><td>Incidentals</td><td>$" + data.breakdownpdf.Incidental + "</td></tr>";
                body += "<tr><td>M&IE Total</td><td>$" + data.breakdownpdf.Total + "</td></tr>";
                // "{0:n}" uses the current culture with two decimals and group separators, so 46.5
                // appears as 46.50 and 1234 as 1,234.00 under an en-US culture.
                body += "<tr><td>First and Last Day</td><td>$" + String.Format("{0:n}", firstlast_day_breakdown_M) + "</td></tr></table>";
                

                // The definitions and store links below are the same text in all three report
                // methods, so a wording change has to be made in each of them to keep the emails
                // consistent.
                body += "<p><b>Definitions</b></p>";
                body += "<p>M&IE (Full Day) - the full daily amount received for a single calendar day of travel when that day is neither the first nor last day of travel.</p>";
                body += "<p>M&IE (First & Last Day) - amount received on the first and last day of travel and equals 75% of total M&IE.</p>";
                body += "<p>M&IE Allowance Breakdown - amounts for specific meals are provided should you need to deduct any of those meals from your trip voucher. For example, if your trip includes meals that are already paid for by the government (such as through a registration fee for a conference), you may need to deduct those meals from your voucher. Refer to FTR §301-11.18 for specific guidance.</p>";

                body += "<p>Download the GALVIVO Per Diem mobile app:</p>";
                body += "<p><a href=\"http://itunes.apple.com/us/app/per-diem-for-continental-u.s/id438535861?ls=1&mt=8\"><img src=\"https://www.agency.example/cdnstatic/apple_app-store.png\"></a></p>";
                body += "<p><a href=\"https://market.android.com/details?id=gov.galvivo.android.perdiem&feature=search_result#?t=W251bGwsMSwxLDEsImdvdi5nc2EuYW5kcm9pZC5wZXJkaWVtIl0\"><img src=\"https://www.agency.example/cdnstatic/google_play_badge-small.png\"></a></p>";
            }

            //Email code above
            EmailMessage message = new EmailMessage
            {
                Subject = "GALVIVO Monthly Per Diem Rates for " + data.locationpdf + ", " + data.monthlabelpdf,
                Body = body,
                BodyFormat = EmailBodyFormat.Html
            };

            //pdf attachment code
            if (Device.RuntimePlatform == "Android")
            {
                // Turns on the Xamarin.Essentials experimental flag for email attachments before
                // any attachment is added to the message.
                ExperimentalFeatures.Enable("EmailAttachments_Experimental");

                string fileName = "PerDiem_Monthly.pdf";

                // The file name is fixed per report type, so each monthly report overwrites the
                // previous monthly PDF in the cache directory rather than adding a new one.
                string filePath = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, fileName);

                PDFGenerate pdfGenerate = new PDFGenerate();
                // The PDF has to be written to filePath before the attachment is created from that
                // path, which is why generation is called here ahead of Attachments.Add.
                pdfGenerate.GenerateMonthlyDocOnly(filePath, data);

                message.Attachments.Add(new EmailAttachment(filePath));
                // The returned task is not awaited, so this method returns as soon as the composer
                // has been requested; the user then sends the message from the mail app.
                Email.ComposeAsync(message);

            }
            else
            {

                // No attachment is added on this branch, because the HTML body built above carries
                // the whole report.
                Email.ComposeAsync(message);

            }

        }

        //Date Range Email Body:  METHOD 2, DEVICE EMAIL APP
        //***************************************************************************
        public void GenerateEmailBody_DateRange_Method2(UseLocationPage data)
        {
            string body = "<h3>Per Diem Date Range Report</h3>";

            if (Device.RuntimePlatform == "Android")
            {
                body += "<p>Please refer to the PDF attachment in this email with details on this report.</p>";
            }
            else
            {
                // header
                body += "<p>Here are the results of your recent per diem mobile app lookup:</p>";

                body += "<p><b>Location:</b> " + data.locationpdf + "</p>";
                // Start and end dates are written with a full month name, a two-digit day, a comma
                // and a four-digit year, the same pattern the subject line uses.
                body += "<p><b>When:</b> " + data.tripDatesPDF.start.ToString("MMMM dd',' yyyy") + " - " + data.tripDatesPDF.end.ToString("MMMM dd',' yyyy") + "</p>";

                //daily rate, nights, lodging total by month

                body += "<table style=\"border-collapse:collapse\" border=\"1\" cellpadding=\"3\">";
                body += "<tr><td><b>Month</b></td><td><b>Daily Rate</b></td><td><b># of Nights</b></td><td><b>Lodging Total</b></td></tr>";
                // One row is written per key in lodgingByMonthPDF, whose int value is that month's
                // nightly lodging rate. The same key must exist in nightsByMonthPDF and
                // lodgingTotalByMonthPDF, or the indexers below throw KeyNotFoundException.
                foreach (KeyValuePair<string, int> pair in data.lodgingByMonthPDF)
                {
                    string[] stringArray;
                    // Only the first space-separated token of the key is shown in the Month
                    // column; a key with no space is shown whole.
                    stringArray = pair.Key.Split(new string[] { " " }, StringSplitOptions.None);
                    body += "<tr><td>" + stringArray[0] + "</td>";
                    decimal monthly_per_night = Convert.ToDecimal(pair.Value.ToString());
                    // The int rate becomes a decimal through its string form so it can be shown
                    // with two decimals; for example, 150 prints as 150.00.
                    body += "<td>$" + String.Format("{0:n}", monthly_per_night) + "</td>";

                    // nightsByMonthPDF holds full days, so the first month's nights also count the
                    // first day.
                    body += "<td>" + (data.nightsByMonthPDF[pair.Key] + (pair.Key == data.mieByMonthPDF.First().Key ? 1 : 0)) + "</td>";

                    // The month's lodging total is read as supplied rather than computed from rate
                    // times nights, so the row shows whatever the caller calculated.
                    decimal monthly_total = Convert.ToDecimal(data.lodgingTotalByMonthPDF[pair.Key].ToString());
                    body += "<td>$" + String.Format("{0:n}", monthly_total) + "</td></tr>";
                }
                body += "</table>";

                //max lodging total here
                decimal max_lodging_total_pdf = Convert.ToDecimal(data.maxLodgingTotalPDF.ToString());
                // The maximum lodging total is likewise taken from data rather than summed from
                // the rows above.
                body += "<p><b>Max Lodging Total:</b> $" + String.Format("{0:n}", max_lodging_total_pdf) + "</p>";

                //max trip allowance
                decimal max_trip_allowance_pdf = Convert.ToDecimal(data.maxTripAllowancePDF.ToString());

                //trip allowances table
                body += "<table style=\"border-collapse:collapse\" border=\"1\" cellpadding=\"3\">";
                // This table has a fixed first-day row, one full-day row per month and a fixed
                // last-day row, each with rate, count and total columns.
                body += "<tr><td><b>Type of Day</b></td><td><b>Daily Rate</b></td><td><b># of Days</b></td><td><b>M&IE Total</b></td></tr>";

                decimal first_day_pdf = Convert.ToDecimal(data.firstDayPDF.ToString());
                // shortMonth is indexed by DateTime.Month, which runs from 1 to 12, so it needs an
                // entry at index 12. The first day always counts as one day, so its total equals
                // its rate.
                body += "<tr><td>First Day, " + data.shortMonth[data.tripDatesPDF.start.Month] + "</td><td>$" + String.Format("{0:n}", first_day_pdf) + "</td><td>1</td><td>$" + String.Format("{0:n}", first_day_pdf) + "</td></tr>";

                // mieByMonthPDF supplies the full-day M&IE rate per month as a short. Each of its
                // keys must also be in nightsByMonthPDF, which gives the number of full days for
                // that month.
                foreach (KeyValuePair<string, short> allowance_pair in data.mieByMonthPDF)
                {
                    string name_pair = allowance_pair.Key;
                    // The short rate is widened to int when multiplied by the day count below, so
                    // a rate of 66 over 3 full days gives 198.
                    short value_pair = allowance_pair.Value;

                    //monthly m&ie
                    int monthly_mie = value_pair * data.nightsByMonthPDF[allowance_pair.Key];

                    // The day count shown is clamped to 0.
                    if (data.nightsByMonthPDF[allowance_pair.Key] < 0)
                    {
                        // The clamp writes back into the caller's nightsByMonthPDF, so the zero
                        // stays on the data object after this method returns. The lodging table
                        // above read these counts before this point.
                        data.nightsByMonthPDF[allowance_pair.Key] = 0;
                    }
                    // monthly_mie was computed from the count before the clamp, so it needs its
                    // own check: 66 times -1 day gives -66, which is raised to 0 here.
                    if (monthly_mie < 0)
                    {
                        monthly_mie = 0;
                    }
                    String nights_pdf = data.nightsByMonthPDF[allowance_pair.Key].ToString();

                    // The row label drops the last four characters of the key, so a key ending in
                    // a space and a four-digit year keeps only the month part and that space. A
                    // key shorter than four characters makes Substring throw
                    // ArgumentOutOfRangeException.
                    body += "<tr><td>Full Day, " + name_pair.Substring(0, name_pair.Length - 4) + "</td>";
                    decimal value_pair_d = Convert.ToDecimal(value_pair.ToString());
                    body += "<td>$" + String.Format("{0:n}", value_pair_d) + "</td>";
                    // The count printed here is read from the dictionary after the clamp, so it is
                    // never below zero.
                    body += "<td>" + data.nightsByMonthPDF[allowance_pair.Key] + "</td>";
                    decimal monthly_mie_pdf = Convert.ToDecimal(monthly_mie.ToString());
                    body += "<td>$" + String.Format("{0:n}", monthly_mie_pdf) + "</td></tr>";
                }

                //last day, {month}
                decimal last_day_pdf = Convert.ToDecimal(data.lastDayPDF.ToString());
                // The last-day row mirrors the first-day row, using the end date's month and a
                // fixed count of one.
                body += "<tr><td>Last Day, " + data.shortMonth[data.tripDatesPDF.end.Month] + "</td><td>$" + String.Format("{0:n}", last_day_pdf) + "</td><td>1</td><td>$" + String.Format("{0:n}", last_day_pdf) + "</td></tr>";
                body += "</table>";

                //mie total here
                decimal mie_total_pdf = Convert.ToDecimal(data.MIETotalPDF.ToString());
                // The M&IE total is taken from MIETotalPDF as supplied, not added up from the rows
                // shown.
                body += "<p><b>M&IE Total: </b> $" + String.Format("{0:n}", mie_total_pdf) + "</p>";

                //max trip allowance here
                body += "<p><b>Max Trip Allowance:</b> $" + String.Format("{0:n}", max_trip_allowance_pdf) + "</p>";


                // M&IE allowance breakdown table, one column per fiscal year
                body += "<p><b>M&IE Allowance Breakdown</b></p>";
                // The breakdown is written row by row, and each row loops over all fiscal years,
                // so the k-th column of every row belongs to the k-th entry of number_of_yearspdf.
                body += "<table style=\"border-collapse:collapse\" border=\"1\" cellpadding=\"3\">";

                body += "<tr><td>Meal</td>";
                // Each year from number_of_yearspdf is printed after "FY "; an empty list leaves
                // only the Meal column in every row.
                for (int k = 0; k < data.number_of_yearspdf.Count; k++)
                {
                    body += "<td>FY " + data.number_of_yearspdf[k] + "</td>";
                }
                body += "</tr>";

                body += "<tr><td>Breakfast</td>";
                // MieBreakdownAllPDF is indexed in step with number_of_yearspdf, so it must hold
                // at least as many entries or the lookup fails at the first missing index.
                for (int k = 0; k < data.number_of_yearspdf.Count; k++)
                {
                    decimal breakfast = Convert.ToDecimal(data.MieBreakdownAllPDF[k].Breakfast.ToString());
                    body += "<td>$" + String.Format("{0:n}", breakfast) + "</td>";
                }
                body += "</tr>";

                body += "<tr><td>Lunch</td>";
                for (int k = 0; k < data.number_of_yearspdf.Count; k++)
                {
                    decimal lunch = Convert.ToDecimal(data.MieBreakdownAllPDF[k].Lunch.ToString());
                    body += "<td>$" + String.Format("{0:n}", lunch) + "</td>";
                }
                body += "</tr>";

                body += "<tr><td>Dinner</td>";
                for (int k = 0; k < data.number_of_yearspdf.Count; k++)
                {
                    decimal dinner = Convert.ToDecimal(data.MieBreakdownAllPDF[k].Dinner.ToString());
                    body += "<td>$" + String.Format("{0:n}", dinner) + "</td>";
                }
                body += "</tr>";

                body += "<tr><td>Incidentals</td>";
                for (int k = 0; k < data.number_of_yearspdf.Count; k++)
                {
                    decimal incidental = Convert.ToDecimal(data.MieBreakdownAllPDF[k].Incidental.ToString());
                    body += "<td>$" + String.Format("{0:n}", incidental) + "</td>";
                }
                body += "</tr>";

                body += "<tr><td>M&IE Total</td>";
                for (int k = 0; k < data.number_of_yearspdf.Count; k++)
                {
                    decimal total = Convert.ToDecimal(data.MieBreakdownAllPDF[k].Total.ToString());
                    body += "<td>$" + String.Format("{0:n}", total) + "</td>";
                }
                body += "</tr>";


                // This row reads each year's FirstLastDay value and formats it the same way as the
                // meal rows above.
                body += "<tr><td>First and Last Day</td>";
                for (int k = 0; k < data.number_of_yearspdf.Count; k++)
                {
                    decimal lastday = Convert.ToDecimal(data.MieBreakdownAllPDF[k].FirstLastDay.ToString());
                    body += "<td>$" + String.Format("{0:n}", lastday) + "</td>";
                }
                body += "</tr>";
                body += "</table>";

                body += "<p><b>Definitions</b></p>";
                body += "<p>M&IE (Full Day) - the full daily amount received for a single calendar day of travel when that day is neither the first nor last day of travel.</p>";
                body += "<p>M&IE (First & Last Day) - amount received on the first and last day of travel and equals 75% of total M&IE.</p>";
                body += "<p>M&IE Allowance Breakdown - amounts for specific meals are provided should you need to deduct any of those meals from your trip voucher. For example, if your trip includes meals that are already paid for by the government (such as through a registration fee for a conference), you may need to deduct those meals from your voucher. Refer to FTR §301-11.18 for specific guidance.</p>";

                body += "<p>Download the GALVIVO Per Diem mobile app:</p>";
                body += "<p><a href=\"http://itunes.apple.com/us/app/per-diem-for-continental-u.s/id438535861?ls=1&mt=8\"><img src=\"https://www.agency.example/cdnstatic/apple_app-store.png\"></a></p>";
                body += "<p><a href=\"https://market.android.com/details?id=gov.galvivo.android.perdiem&feature=search_result#?t=W251bGwsMSwxLDEsImdvdi5nc2EuYW5kcm9pZC5wZXJkaWVtIl0\"><img src=\"https://www.agency.example/cdnstatic/google_play_badge-small.png\"></a></p>";
            }

            //Email code above
            var message = new EmailMessage
            {
                Subject = "GALVIVO Per Diem Email Results for " + data.locationpdf + ", " + data.tripDatesPDF.start.ToString("MMMM dd',' yyyy") + " - " + data.tripDatesPDF.end.ToString("MMMM dd',' yyyy"),
                Body = body,
                BodyFormat = EmailBodyFormat.Html
            };

            //pdf attachment code
            if (Device.RuntimePlatform == "Android")
            {
                ExperimentalFeatures.Enable("EmailAttachments_Experimental");

                // Each report type has its own file name, so date range and monthly PDFs can sit
                // in the cache together, but a new date range report replaces the old one.
                string fileName = "PerDiem_DateRange.pdf";

                string filePath = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, fileName);

                PDFGenerate pdfGenerate = new PDFGenerate();
                // As in the monthly report, the PDF is written before the attachment refers to its
                // path.
                pdfGenerate.GenerateDateRangeDocOnly(filePath, data);
                message.Attachments.Add(new EmailAttachment(filePath));
                Email.ComposeAsync(message);

            }
            else
            {

                Email.ComposeAsync(message);

            }

        }

        //Fiscal Year Email Body:  METHOD 2, DEVICE EMAIL APP
        //***************************************************************************
        public void GenerateEmailBody_FiscalYear_Method2(UseLocationPage data)
        {
            string body = "<h3>Per Diem Fiscal Year Report</h3>";

            if (Device.RuntimePlatform == "Android")
            {
                body += "<p>Please refer to the PDF attachment in this email with details on this report.</p>";
            }
            else
            {
                // header
                body += "<p>Here are the results of your recent per diem mobile app lookup:</p>";

                body += "<p><b>Location:</b> " + data.locationpdf + "</p>";
                // monthlabelpdf serves as the period label here and again in the subject line.
                body += "<p><b>When:</b> " + data.monthlabelpdf + "</p>";

                //table for month, year, lodging, m&ie

                body += "<table style=\"border-collapse:collapse\" border=\"1\" cellpadding=\"3\">";
                // Rows run from October through September: the first three use PreviousYearpdf and
                // the rest use FiscalSearchYearpdf, so one fiscal year spans two calendar years.
                body += "<tr><td>Month</td><td>Year</td><td>Lodging</td><td>M&IE (Full Day)</td><td>M&IE (First and Last Day)</td></tr>";

                //has to use <previous year value> for october, november, december
                body += "<tr><td>Oct</td><td>" + data.PreviousYearpdf + "</td>";
                // Lodging varies per month through the Oct to Sep fields, but the full-day M&IE
                // column repeats one Meals value in every row. The 75% column parses
                // App.FiscalCurrentDestination.Meals, read from App rather than from data, so "72"
                // there gives 54 in each row.
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Oct + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>Nov</td><td>" + data.PreviousYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Nov + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>Dec</td><td>" + data.PreviousYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Dec + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                //has to use <searched year> for january - september

                body += "<tr><td>Jan</td><td>" + data.FiscalSearchYearpdf + "</td>";
                // The January to September rows follow the same pattern as the October rows, now
                // with the searched year.
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Jan + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>Feb</td><td>" + data.FiscalSearchYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Feb + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>Mar</td><td>" + data.FiscalSearchYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Mar + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>Apr</td><td>" + data.FiscalSearchYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Apr + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>May</td><td>" + data.FiscalSearchYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.May + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>Jun</td><td>" + data.FiscalSearchYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Jun + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>Jul</td><td>" + data.FiscalSearchYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Jul + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>Aug</td><td>" + data.FiscalSearchYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Aug + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "<tr><td>Sep</td><td>" + data.FiscalSearchYearpdf + "</td>";
                body += "<td>$" + data.FiscalCurrentDestinationPDF.Sep + "</td><td>$" + data.FiscalCurrentDestinationPDF.Meals + "</td><td>$" + (Int16.Parse(App.FiscalCurrentDestination.Meals) * .75).ToString() + "</td></tr>";

                body += "</table>";

                //M&IE Allowance breakdown table
                decimal firstlast_day_breakdown_FY = Convert.ToDecimal(data.breakdownpdf.FirstLastDay.ToString());
                // This breakdown is a single column for the looked-up rate, the same layout as the
                // monthly report.
                body += "<p><b>M&IE Allowance Breakdown</b></p>";
                body += "<table style=\"border-collapse:collapse\" border=\"1\" cellpadding=\"3\"><tr><td>Breakfast</td><td>$" + data.breakdownpdf.Breakfast + "</td></tr>";
                body += "<tr><td>Lunch</td><td>$" + data.breakdownpdf.Lunch + "</td></tr>";
                body += "<tr><td>Dinner</td><td>$" + data.breakdownpdf.Dinner + "</td></tr>";
                body += "<tr><td>Incidentals</td><td>$" + data.breakdownpdf.Incidental + "</td></tr>";
                body += "<tr><td>M&IE Total</td><td>$" + data.breakdownpdf.Total + "</td></tr>";
                body += "<tr><td>First and Last Day</td><td>$" + String.Format("{0:n}", firstlast_day_breakdown_FY) + "</td></tr></table>";

                body += "<p><b>Definitions</b></p>";
                body += "<p>M&IE (Full Day) - the full daily amount received for a single calendar day of travel when that day is neither the first nor last day of travel.</p>";
                body += "<p>M&IE (First & Last Day) - amount received on the first and last day of travel and equals 75% of total M&IE.</p>";
                body += "<p>M&IE Allowance Breakdown - amounts for specific meals are provided should you need to deduct any of those meals from your trip voucher. For example, if your trip includes meals that are already paid for by the government (such as through a registration fee for a conference), you may need to deduct those meals from your voucher. Refer to FTR §301-11.18 for specific guidance.</p>";

                body += "<p>Download the GALVIVO Per Diem mobile app:</p>";
                body += "<p><a href=\"http://itunes.apple.com/us/app/per-diem-for-continental-u.s/id438535861?ls=1&mt=8\"><img src=\"https://www.agency.example/cdnstatic/apple_app-store.png\"></a></p>";
                body += "<p><a href=\"https://market.android.com/details?id=gov.galvivo.android.perdiem&feature=search_result#?t=W251bGwsMSwxLDEsImdvdi5nc2EuYW5kcm9pZC5wZXJkaWVtIl0\"><img src=\"https://www.agency.example/cdnstatic/google_play_badge-small.png\"></a></p>";
            }

            //Email code above
            EmailMessage message = new EmailMessage
            {
                Subject = "GALVIVO " + data.monthlabelpdf + " Per Diem Rates for " + data.locationpdf,
                Body = body,
                BodyFormat = EmailBodyFormat.Html
            };

            //pdf attachment code
            if (Device.RuntimePlatform == "Android")
            {
                ExperimentalFeatures.Enable("EmailAttachments_Experimental");

                // Fiscal year reports use their own cache file name, so each one replaces the
                // previous fiscal year PDF.
                string fileName = "PerDiem_FiscalRange.pdf";

                string filePath = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, fileName);

                PDFGenerate pdfGenerate = new PDFGenerate();
                // The PDF is generated before the attachment is added, as in the other two
                // reports.
                pdfGenerate.GenerateFiscalYearDocOnly(filePath, data);

                message.Attachments.Add(new EmailAttachment(filePath));
                Email.ComposeAsync(message);
            }
            else
            {
                // No attachment is added on this branch, because the inline tables carry the whole
                // report.
                Email.ComposeAsync(message);

            }


        }

        /// <summary>
        /// Sends the given HTML body directly over SMTP, blocking until the server accepts the
        /// message or an SmtpException is thrown. It does not use the device composer and attaches
        /// nothing.
        /// </summary>
        public void SendEmail(string body, string input = null)
        {
            MailMessage mail = new MailMessage();
            SmtpClient SmtpServer = new SmtpClient("smtp.gmail.com");

            mail.From = new MailAddress("report.sender@mail.example");
            // input is the recipient address string passed to To.Add, and the subject below stays
            // the same whatever report the body holds.
            mail.To.Add(input);
            mail.Subject = "PerDiem Email Results";
            mail.Body = body;
            mail.IsBodyHtml = true;

            // With EnableSsl set, SmtpClient upgrades the plain connection on this port through
            // STARTTLS before sending.
            SmtpServer.Port = 587;
            SmtpServer.Host = "smtp.gmail.com";
            SmtpServer.EnableSsl = true;
            // UseDefaultCredentials is set to false before Credentials is assigned, because
            // setting it afterwards would replace the explicit credentials.
            SmtpServer.UseDefaultCredentials = false;
            SmtpServer.Credentials = new System.Net.NetworkCredential("report.sender@mail.example", "YOUR_SMTP_PASSWORD");

            // Send is synchronous, so a caller on the UI thread waits for the whole SMTP exchange
            // to finish.
            SmtpServer.Send(mail);
        }
    }
}
