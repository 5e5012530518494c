/*
 * Builds per diem rate reports as PDF files with iTextSharp in three layouts: a single month, a
 * trip date range split by month, and a fiscal year listed month by month. Each layout mostly
 * reads rates, labels and totals that are already worked out on a UseLocationPage instance, and
 * formats them. It computes only the 75% first-and-last-day figure and the per-month full-day
 * totals itself. The three DocOnly methods write to a path the caller gives. The three
 * GeneratePerDiem_PDF methods pass the data and a fixed file name to the platform downloader on
 * Android, and on other platforms build the report body themselves into the documents folder.
 * Every report runs in the same order: bind a writer to a stream, open the document, add the
 * remote logo, headings, tables and definition text, then close it.
 */
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Image = iTextSharp.text.Image;
using Font = iTextSharp.text.Font;
using Element = iTextSharp.text.Element;

namespace PerDiem
{
    /// <summary>
    /// Keeps no state between reports. Each method creates its own stream, Document and writer, so
    /// calls only share the downloader field and the fixed output files they overwrite.
    /// </summary>
    public class PDFGenerate
    {
        /// <summary>
        /// Resolved through the Xamarin.Forms DependencyService when the instance is constructed,
        /// so the platform implementation must be registered before a PDFGenerate is created. Only
        /// the Android branches of the GeneratePerDiem_PDF methods use it.
        /// </summary>
        IDownloader downloader = DependencyService.Get<IDownloader>();

        /// <summary>
        /// The logo at the top of every report; GALVIVO_SERVER, when set, replaces the scheme,
        /// host and port.
        /// </summary>
        static readonly string LogoUrl = (Environment.GetEnvironmentVariable("GALVIVO_SERVER") ?? "https://www.galvivo.gov") + "/sites/galvivo.gov/templates/resources/images/nav-logo.png";

        /// <summary>
        /// The body is empty; the downloader field initializer has already run by the time it is
        /// reached.
        /// </summary>
        public PDFGenerate()
        {
        }

        /// <summary>
        /// Writes the single-month report to filePath: logo, title, location and month labels, a
        /// three-column lodging and M&amp;IE table, the per-meal breakdown, the definitions and a
        /// link. It needs data.LodgingMealspdf and data.breakdownpdf to be set, and
        /// LodgingMealspdf.Meals must hold a whole number because short.Parse rejects anything
        /// else.
        /// </summary>
        public void GenerateMonthlyDocOnly(String filePath, UseLocationPage data)
        {

            // FileMode.Create replaces any existing file at this path. The stream is handed to the
            // writer, Close at the end of the method finishes the PDF, and the using releases the
            // stream when the method ends early.
            using FileStream fs = new FileStream(filePath, FileMode.Create);
            // The parameterless Document uses the library defaults for page size and margins;
            // every report in this class relies on them.
            Document document = new Document();
            // GetInstance must be called before Open. It attaches a writer to the document, so
            // everything added after Open is encoded into fs.
            PdfWriter writer = PdfWriter.GetInstance(document, fs);

            //Open the PDF document
            document.Open();

            // The logo is fetched over the network every time a report is built. If the fetch
            // fails, the exception escapes after the file has been created and before Close runs,
            // leaving the file unfinished.
            Uri uri = new Uri(LogoUrl);
            // LogoUrl is built once when the type is initialized, so the server variable is read a
            // single time per process. Image.GetInstance then reads the image from that address
            // and blocks until it arrives.
            var logo = Image.GetInstance(uri);
            // Scales the image to 24 percent of its native size in both directions; an image 1000
            // units wide is drawn 240 units wide.
            logo.ScalePercent(24f);
            document.Add(logo);
            // A paragraph holding a single space is the spacing device used throughout the class.
            // Each one adds a blank line between blocks, so removing one only closes a gap and
            // never changes content.
            document.Add(new Paragraph(" "));

            //Set the default font. You can set different ones for the title
            //and the body if you wish
            Font standardFont = FontFactory.GetFont("Helvetica-Bold", 12);

            // Headings are built as a Phrase and then a Paragraph so the bold Chunk keeps its
            // font. A Paragraph built straight from a string would use the default regular font.
            Phrase titleBold = new Phrase();
            titleBold.Add(new Chunk("GALVIVO Monthly Per Diem Rates", standardFont));
            Paragraph title = new Paragraph(titleBold);
            // The library maps the string to its alignment constant. Justify only stretches lines
            // that wrap, so a one-line heading still reads as left-aligned.
            title.SetAlignment("Justify");
            document.Add(title);
            document.Add(new Paragraph(" "));

            // The location and the month label each become a separate bold line, printed exactly
            // as they are stored on data.
            Phrase location = new Phrase();
            location.Add(new Chunk(data.locationpdf, standardFont));

            Phrase month = new Phrase();
            month.Add(new Chunk(data.monthlabelpdf, standardFont));

            // Each phrase is wrapped in its own Paragraph so the location and the month each start
            // on a new line.
            Paragraph locationLine = new Paragraph(location);
            Paragraph monthLine = new Paragraph(month);
            title.SetAlignment("Justify");
            document.Add(locationLine);
            document.Add(new Paragraph(" "));
            document.Add(monthLine);
            document.Add(new Paragraph(" "));

            // PdfPTable fills cells left to right and starts a new row after every third cell. The
            // three header cells form the first row and the three values below form the second.
            PdfPTable table = new PdfPTable(3);

            titleBold = new Phrase();
            titleBold.Add(new Chunk("Lodging", standardFont));
            table.AddCell(titleBold);

            Phrase col2 = new Phrase();
            col2.Add(new Chunk("M&IE (Full Rate)", standardFont));
            table.AddCell(col2);

            Phrase col3 = new Phrase();
            col3.Add(new Chunk("M&IE (First and Last Day)", standardFont));
            table.AddCell(col3);

            // Date DataTable Table
            table.AddCell("$" + data.LodgingMealspdf.Lodging);
            // Lodging and Meals are joined to a dollar sign as text, with no number formatting, so
            // they print exactly as stored. The same Meals string is parsed again on the next
            // line.
            table.AddCell("$" + data.LodgingMealspdf.Meals);
            // The first-and-last-day cell is 75% of Meals: short.Parse, then multiplication by the
            // double 0.75, then the default ToString. Meals "59" gives 44.25 and prints "$44.25";
            // "64" gives 48 and prints "$48" with no decimals. A value such as "59.00", or one
            // above 32767, makes short.Parse throw, and that exception ends the method before
            // Close.
            table.AddCell("$" + ((short.Parse(data.LodgingMealspdf.Meals)) * 0.75).ToString());

            table.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
            document.Add(table); // Add table to document

            document.Add(new Paragraph(" "));

            //-----------------------------------------------------------------------------
            titleBold = new Phrase();
            // This section heading is built the same way as the title: a bold Chunk in a Phrase,
            // wrapped in a justified Paragraph.
            titleBold.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
            Paragraph titleBold2 = new Paragraph(titleBold);
            titleBold2.SetAlignment("Justify");
            document.Add(titleBold2);

            document.Add(new Paragraph(" "));

            // FirstLastDay goes through its string form and Convert.ToDecimal, which parses with
            // the current culture. It is used only in the last row of the breakdown table, where
            // {0:n} prints group separators and two decimals, so 44.25 prints as "44.25" and 1234
            // as "1,234.00" under a culture that groups with commas.
            decimal total = Convert.ToDecimal(data.breakdownpdf.FirstLastDay.ToString());

            // second DataTable Table
            PdfPTable table2 = new PdfPTable(2);

            // Two columns, label then amount, so each pair of AddCell calls below forms one row.
            table2.AddCell("Breakfast");
            // The meal amounts are joined unformatted, while the First and Last Day row goes
            // through {0:n}. The two styles can show different numbers of decimal places in the
            // same table.
            table2.AddCell("$" + data.breakdownpdf.Breakfast);

            table2.AddCell("Lunch");
            table2.AddCell("$" + data.breakdownpdf.Lunch);

            table2.AddCell("Dinner");
            table2.AddCell("$" + data.breakdownpdf.Dinner);

            table2.AddCell("Incidentals");
            table2.AddCell("$" + data.breakdownpdf.Incidental);

            // The total row prints breakdownpdf.Total as stored. It is not summed from the four
            // rows above, so it only matches them if the caller keeps them consistent.
            table2.AddCell("M&IE Total");
            table2.AddCell("$" + data.breakdownpdf.Total);

            // This is the only cell in this table that is formatted with {0:n}.
            table2.AddCell("First and Last Day");
            table2.AddCell("$" + string.Format("{0:n}", total));

            table2.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
            document.Add(table2); // Add table to document

            document.Add(new Paragraph(" "));
            document.Add(new Paragraph(" "));
            //-----------------------------------------------------------------------------

            titleBold = new Phrase();
            titleBold.Add(new Chunk("Definitions", standardFont));
            titleBold2 = new Paragraph(titleBold);
            titleBold2.SetAlignment("Justify");
            document.Add(titleBold2);

            document.Add(new Paragraph(" "));

            // Each definition paragraph puts a bold term Chunk first and then the plain
            // explanation text in the same Phrase.
            titleBold = new Phrase();
            titleBold.Add(new Chunk("M&IE (Full Day)", standardFont));
            // Text added as a string takes the phrase's own font (see PhraseExtensions at the end
            // of the file). This phrase was created without a font, so the explanation prints in
            // regular weight after the bold term.
            titleBold.Add(" - the full daily amount received for a single calendar day " +
                "of travel when that day is neither the first nor last day of travel.");
            Paragraph titleBold3 = new Paragraph(titleBold);
            document.Add(titleBold3);

            document.Add(new Paragraph(" "));

            // col3 is reused as a scratch Phrase here; the earlier phrase has already been copied
            // into the table cell, so replacing the variable does not change the table.
            col3 = new Phrase();
            col3.Add(new Chunk("M&IE (First & Last Day)", standardFont));
            // The 75% in this text matches the 0.75 factor applied to Meals in the rate table
            // above. Changing one without the other makes the report contradict itself.
            col3.Add(" - amount received on the first and last day of travel and equals 75% of total M&IE.");
            Paragraph titleBold5 = new Paragraph(col3);
            document.Add(titleBold5);

            document.Add(new Paragraph(" "));

            // The breakdown definition is fixed text, and each report in this class carries the
            // same wording.
            col3 = new Phrase();
            col3.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
            col3.Add(" - amounts for specific meals are provided should you need to deduct any of those meals " +
                "from your trip voucher. For example, if your trip includes meals that are already paid for by the government (such as through a registration fee for a conference), you may need to deduct those meals from your voucher. " +
                "Refer to FTR §301-11.18 for specific guidance.");
            Paragraph titleBold6 = new Paragraph(col3);
            document.Add(titleBold6);

            document.Add(new Paragraph(" "));

            //print link in new tab
            Chunk linkData = new Chunk("View GALVIVO.gov");
            // The anchor becomes a clickable link in the PDF, and the visible text stays "View
            // GALVIVO.gov".
            linkData.SetAnchor("http://galvivo.gov/");
            // The link gets its own Paragraph so it sits on a separate line after the spacer.
            var link = new Paragraph();
            link.Add(linkData);
            link.SetAlignment("Justify");
            document.Add(link);

            document.Close();
        }

        /// <summary>
        /// Writes the date range report to filePath. data.nightsByMonthPDF holds the full days of
        /// each month, as the date range tab counts them: the nights, less the first day in the
        /// first month.
        /// </summary>
        public void GenerateDateRangeDocOnly(String filePath,  UseLocationPage data)
        {

            using FileStream fs = new FileStream(filePath, FileMode.Create);
            Document document = new Document();
            PdfWriter writer = PdfWriter.GetInstance(document, fs);

            //Open the PDF document
            document.Open();

            Uri uri = new Uri(LogoUrl);
            var logo = Image.GetInstance(uri);
            logo.ScalePercent(24f);
            document.Add(logo);
            document.Add(new Paragraph(" "));

            //Set the default font. You can set different ones for the title
            //and the body if you wish
            Font standardFont = FontFactory.GetFont("Helvetica-Bold", 12);

            // The date range report opens with the same logo, font and heading pattern as the
            // monthly one; only the title text differs.
            Phrase titleBold = new Phrase();
            titleBold.Add(new Chunk("GALVIVO Per Diem Rates for a Date Range", standardFont));
            Paragraph title = new Paragraph(titleBold);
            title.SetAlignment("Justify");
            document.Add(title);
            document.Add(new Paragraph(" "));

            Phrase location = new Phrase();
            // Both dates use full month name, two-digit day, a literal comma and a four-digit
            // year, with month names from the current culture. The location, start and end are
            // joined onto one bold line.
            location.Add(new Chunk(data.locationpdf + ", " + data.tripDatesPDF.start.ToString("MMMM dd',' yyyy") + " - " + data.tripDatesPDF.end.ToString("MMMM dd',' yyyy"), standardFont));
            Paragraph locationLine = new Paragraph(location);

            locationLine.SetAlignment("Justify");
            document.Add(locationLine);
            document.Add(new Paragraph(" "));

            // Four columns: month, daily lodging rate, nights and lodging total. One row is
            // written for each entry of lodgingByMonthPDF, in the order that dictionary enumerates
            // its entries.
            PdfPTable table = new PdfPTable(4);

            // The header row is the first four cells, each a bold Phrase so the header uses
            // standardFont while the data cells use the default font.
            titleBold = new Phrase();
            titleBold.Add(new Chunk("Month", standardFont));
            table.AddCell(titleBold);

            Phrase col2 = new Phrase();
            col2.Add(new Chunk("Daily Rate", standardFont));
            table.AddCell(col2);

            Phrase col3 = new Phrase();
            col3.Add(new Chunk("# of Nights", standardFont));
            table.AddCell(col3);

            Phrase col4 = new Phrase();
            col4.Add(new Chunk("Lodging Total", standardFont));
            table.AddCell(col4);

            // Date DataTable Table
            foreach (KeyValuePair<string, int> kvp in data.lodgingByMonthPDF)
            {
                // The Month column shows only the text before the first space in the key. For a
                // key such as "March 2024" that is "March"; a key with no space is shown whole.
                string[] temp = kvp.Key.Split(new string[] { " " }, StringSplitOptions.None);

                table.AddCell(temp[0]);

                // The daily rate is an int passed through its string form and formatted with
                // {0:n}, so 150 prints as "$150.00".
                decimal lodgingPrice = Convert.ToDecimal(kvp.Value.ToString());
                table.AddCell("$" + string.Format("{0:n}", lodgingPrice));

                // The first month's nights also count the first day.
                table.AddCell((data.nightsByMonthPDF[kvp.Key] + (kvp.Key == data.mieByMonthPDF.First().Key ? 1 : 0)).ToString());

                // Every key of lodgingByMonthPDF must also exist in nightsByMonthPDF and
                // lodgingTotalByMonthPDF, or the lookup fails. The nights cell above also calls
                // First() on mieByMonthPDF, which throws when that dictionary is empty. Through
                // that cell's +1, a first-month entry of 2 full days prints as 3 nights, while a
                // later month's 2 prints as 2.
                decimal lodgingTotal = Convert.ToDecimal(data.lodgingTotalByMonthPDF[kvp.Key].ToString());
                table.AddCell("$" + string.Format("{0:n}", lodgingTotal));
            }

            table.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
            document.Add(table); // Add table to document

            document.Add(new Paragraph(" "));

            // The maximum lodging total is read from data rather than summed from the Lodging
            // Total column, so the two only agree if the caller keeps them consistent.
            decimal totalValue = Convert.ToDecimal(data.maxLodgingTotalPDF.ToString());
            document.Add(new Paragraph("Max Lodging Total: $" + string.Format("{0:n}", totalValue)));

            document.Add(new Paragraph(" "));

            //-----------------------------------------------------------------------------
            PdfPTable table2 = new PdfPTable(4);

            // The second table has one first-day row, one full-day row for each month in
            // mieByMonthPDF, and one last-day row, each showing rate, count and total.
            titleBold = new Phrase();
            titleBold.Add(new Chunk("Type of Day", standardFont));
            table2.AddCell(titleBold);

            col2 = new Phrase();
            col2.Add(new Chunk("Daily Rate", standardFont));
            table2.AddCell(col2);

            col3 = new Phrase();
            col3.Add(new Chunk("# of Days", standardFont));
            table2.AddCell(col3);

            col4 = new Phrase();
            col4.Add(new Chunk("M&IE Total", standardFont));
            table2.AddCell(col4);

            // first Day M&IE Data 
            table2.AddCell("First Day, " + data.shortMonth[data.tripDatesPDF.start.Month]);
            // shortMonth is indexed by DateTime.Month, which runs from 1 to 12, so it must accept
            // those indices. The first-day rate goes through its string form and {0:n} like the
            // other amounts.
            decimal value1 = Convert.ToDecimal(data.firstDayPDF.ToString());
            table2.AddCell("$" + string.Format("{0:n}", value1));
            // The first-day row always shows a count of 1 and repeats the rate as its total.
            table2.AddCell("1");
            table2.AddCell("$" + string.Format("{0:n}", value1));

            // If the dictionary is empty, no full-day rows are written.
            foreach (KeyValuePair<string, short> kvp in data.mieByMonthPDF)
            {
                var Key = kvp.Key;
                var Value = kvp.Value;

                // Computed before the clamps below, from a short rate times an int day count, so
                // the product is an int; a rate of 64 and 5 days gives 320. A negative count gives
                // a negative product, which the second clamp sets to 0 on its own.
                int total_by_meal = Value * (data.nightsByMonthPDF[kvp.Key]);

                // Drops the last four characters of the key to make the label. For "March 2024"
                // this leaves "March " with its trailing space, and a key shorter than four
                // characters makes Substring throw.
                table2.AddCell("Full Day, " + Key.Substring(0, Key.Length - 4));

                decimal mieFullDayValue = Convert.ToDecimal(Value.ToString());
                table2.AddCell("$" + string.Format("{0:n}", mieFullDayValue));
                // The count is clamped so the table never shows a negative number of days.
                if (data.nightsByMonthPDF[kvp.Key] < 0)
                {
                    // This writes back into the caller's dictionary, so the 0 stays in data after
                    // the report is built and is what any later reader sees.
                    data.nightsByMonthPDF[kvp.Key] = 0;
                }
                table2.AddCell((data.nightsByMonthPDF[kvp.Key]).ToString());
                if (total_by_meal < 0)
                {
                    total_by_meal = 0;
                }
                decimal totalByMeal = Convert.ToDecimal(total_by_meal.ToString());
                // The clamped product is formatted like the other amounts, so 320 prints as
                // "$320.00" and a clamped value as "$0.00".
                table2.AddCell("$" + string.Format("{0:n}", totalByMeal));
            }

            //add last day
            decimal value3 = Convert.ToDecimal(data.lastDayPDF.ToString());
            // The last-day row uses the end date's month and, like the first-day row, a fixed
            // count of 1 with the rate repeated as the total.
            table2.AddCell("Last Day, " + data.shortMonth[data.tripDatesPDF.end.Month]);
            table2.AddCell("$" + string.Format("{0:n}", value3));
            table2.AddCell("1");
            table2.AddCell("$" + string.Format("{0:n}", value3));

            table2.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
            document.Add(table2); // Add table to document
            //-----------------------------------------------------------------------------

            document.Add(new Paragraph(" "));

            // M&IE Total and Max Trip Allowance both come from data and are not summed from the
            // rows printed above.
            decimal value4 = Convert.ToDecimal(data.MIETotalPDF.ToString());
            document.Add(new Paragraph("M&IE Total: $" + string.Format("{0:n}", value4)));

            document.Add(new Paragraph(" "));

            decimal value5 = Convert.ToDecimal(data.maxTripAllowancePDF.ToString());
            // Formatted with {0:n} like the other totals, so a whole value still prints with two
            // decimals.
            document.Add(new Paragraph("Max Trip Allowance: $" + string.Format("{0:n}", value5)));

            document.Add(new Paragraph(" "));

            //table BreakdownYearTable
            PdfPTable BreakdownYearTable = new PdfPTable(data.number_of_yearspdf.Count + 1);

            // The year table has one label column plus one column per entry in number_of_yearspdf,
            // and each row below adds its label and then exactly Count cells, so the rows stay
            // aligned. MieBreakdownAllPDF must have at least as many entries as
            // number_of_yearspdf, in the same order. With two years the table has three columns.
            BreakdownYearTable.AddCell("Meal");
            for (int i = 0; i < data.number_of_yearspdf.Count; i++)
            {
                // Each column heading is "FY " followed by that year entry's ToString output.
                BreakdownYearTable.AddCell("FY " + data.number_of_yearspdf[i].ToString());
            }

            BreakdownYearTable.AddCell("Breakfast");

            for (int i = 0; i < data.number_of_yearspdf.Count; i++)
            {
                // Each meal value goes through ToString, Convert.ToDecimal and {0:n}, so 13 prints
                // as "$13.00".
                decimal breakfastValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Breakfast.ToString());
                BreakdownYearTable.AddCell("$" + string.Format("{0:n}", breakfastValue));
            }

            BreakdownYearTable.AddCell("Lunch");

            for (int i = 0; i < data.number_of_yearspdf.Count; i++)
            {
                decimal lunchValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Lunch.ToString());
                BreakdownYearTable.AddCell("$" + string.Format("{0:n}", lunchValue));
            }

            BreakdownYearTable.AddCell("Dinner");

            for (int i = 0; i < data.number_of_yearspdf.Count; i++)
            {
                decimal dinnerValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Dinner.ToString());
                BreakdownYearTable.AddCell("$" + string.Format("{0:n}", dinnerValue));
            }

            BreakdownYearTable.AddCell("Incidentals");

            for (int i = 0; i < data.number_of_yearspdf.Count; i++)
            {
                decimal incidentalsValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Incidental.ToString());
                BreakdownYearTable.AddCell("$" + string.Format("{0:n}", incidentalsValue));
            }

            BreakdownYearTable.AddCell("M&IE Total");

            for (int i = 0; i < data.number_of_yearspdf.Count; i++)
            {
                decimal totalValue1 = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Total.ToString());
                BreakdownYearTable.AddCell("$" + string.Format("{0:n}", totalValue1));
            }

            // The last row of the year table lists each year's first-and-last-day amount.
            BreakdownYearTable.AddCell("First and Last Day");

            for (int i = 0; i < data.number_of_yearspdf.Count; i++)
            {
                // These amounts are printed as stored for each year; no 75% factor is applied
                // here.
                decimal firstLastDayValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].FirstLastDay.ToString());
                BreakdownYearTable.AddCell("$" + string.Format("{0:n}", firstLastDayValue));
            }

            BreakdownYearTable.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc

            document.Add(BreakdownYearTable);

            document.Add(new Paragraph(" "));

            //-----------------------------------------------------------------------------

            titleBold = new Phrase();
            titleBold.Add(new Chunk("Definitions", standardFont));
            Paragraph titleBold2 = new Paragraph(titleBold);
            titleBold2.SetAlignment("Justify");
            document.Add(titleBold2);

            document.Add(new Paragraph(" "));

            // The definitions block matches the monthly report word for word.
            titleBold = new Phrase();
            titleBold.Add(new Chunk("M&IE (Full Day)", standardFont));
            titleBold.Add(" - the full daily amount received for a single calendar day " +
                "of travel when that day is neither the first nor last day of travel.");
            Paragraph titleBold3 = new Paragraph(titleBold);
            document.Add(titleBold3);

            document.Add(new Paragraph(" "));

            col3 = new Phrase();
            col3.Add(new Chunk("M&IE (First & Last Day)", standardFont));
            col3.Add(" - amount received on the first and last day of travel and equals 75% of total M&IE.");
            Paragraph titleBold5 = new Paragraph(col3);
            document.Add(titleBold5);

            document.Add(new Paragraph(" "));

            col3 = new Phrase();
            col3.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
            col3.Add(" - amounts for specific meals are provided should you need to deduct any of those meals " +
                "from your trip voucher. For example, if your trip includes meals that are already paid for by the government (such as through a registration fee for a conference), you may need to deduct those meals from your voucher. " +
                "Refer to FTR §301-11.18 for specific guidance.");
            Paragraph titleBold6 = new Paragraph(col3);
            document.Add(titleBold6);

            document.Add(new Paragraph(" "));


            //print link in new tab
            Chunk linkData = new Chunk("View GALVIVO.gov");
            // This link paragraph sets no alignment, so it takes the paragraph default, and a
            // spacer follows it before Close.
            linkData.SetAnchor("http://galvivo.gov/");
            var link = new Paragraph();
            link.Add(linkData);
            document.Add(link);

            document.Add(new Paragraph(" "));

            document.Close();

        }

        /// <summary>
        /// Writes the fiscal-year report to filePath: a twelve-row table from October to September
        /// with each month's lodging from FiscalCurrentDestinationPDF, the shared meal rate and its
        /// 75% share, then the meal breakdown and the definitions. Unlike the other two DocOnly
        /// methods, it adds no link paragraph.
        /// </summary>
        public void GenerateFiscalYearDocOnly(String filePath, UseLocationPage data)
        {

            using FileStream fs = new FileStream(filePath, FileMode.Create);
            Document document = new Document();
            PdfWriter writer = PdfWriter.GetInstance(document, fs);

            //Open the PDF document
            document.Open();

            Uri uri = new Uri(LogoUrl);
            var logo = Image.GetInstance(uri);
            logo.ScalePercent(24f);
            document.Add(logo);
            document.Add(new Paragraph(" "));

            //Set the default font. You can set different ones for the title
            //and the body if you wish
            Font standardFont = FontFactory.GetFont("Helvetica-Bold", 12);

            Phrase titleBold = new Phrase();
            titleBold.Add(new Chunk("GALVIVO Fiscal Year Per Diem Rates", standardFont));
            Paragraph title = new Paragraph(titleBold);
            title.SetAlignment("Justify");
            document.Add(title);
            document.Add(new Paragraph(" "));

            Phrase location_Month = new Phrase();
            // The location and monthlabelpdf share a single bold line here, joined by a comma.
            location_Month.Add(new Chunk(data.locationpdf + ", " + data.monthlabelpdf, standardFont));
            Paragraph locationMonthLine = new Paragraph(location_Month);

            title.SetAlignment("Justify");
            document.Add(locationMonthLine);
            document.Add(new Paragraph(" "));

            // Five columns: month, year, lodging, full-day M&IE and first-and-last-day M&IE. The
            // header plus twelve month rows fill it exactly.
            PdfPTable date_DataTable_Table = new PdfPTable(5);

            titleBold = new Phrase();
            titleBold.Add(new Chunk("Month", standardFont));
            date_DataTable_Table.AddCell(titleBold);

            Phrase col2 = new Phrase();
            col2.Add(new Chunk("Year", standardFont));
            date_DataTable_Table.AddCell(col2);

            Phrase col3 = new Phrase();
            col3.Add(new Chunk("Lodging", standardFont));
            date_DataTable_Table.AddCell(col3);

            Phrase col4 = new Phrase();
            col4.Add(new Chunk("M&IE (Full Day)", standardFont));
            date_DataTable_Table.AddCell(col4);

            Phrase col5 = new Phrase();
            col5.Add(new Chunk("M&IE (First and Last Day)", standardFont));
            date_DataTable_Table.AddCell(col5);

            // October to December are labelled with PreviousYearpdf and January to September with
            // FiscalSearchYearpdf, so the table runs October to September across two calendar
            // years.
            date_DataTable_Table.AddCell("Oct");
            date_DataTable_Table.AddCell(data.PreviousYearpdf);

            // Each month's lodging comes from the matching property of FiscalCurrentDestinationPDF
            // and is printed unformatted. The meal rate is the same Meals value on every row.
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Oct);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);

            // The first-and-last-day amount is computed once as 75% of the parsed meal rate and
            // reused in all twelve rows; a rate of "64" gives 48, printed "$48.00". It reads
            // App.FiscalCurrentDestination.Meals, so that value must be set and hold a whole
            // number no larger than 32767.
            decimal value = Convert.ToDecimal(short.Parse(App.FiscalCurrentDestination.Meals) * 0.75);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("Nov");
            date_DataTable_Table.AddCell(data.PreviousYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Nov);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("Dec");
            date_DataTable_Table.AddCell(data.PreviousYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Dec);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("Jan");
            date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Jan);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("Feb");
            date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Feb);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("Mar");
            date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Mar);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("Apr");
            date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Apr);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("May");
            date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.May);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("Jun");
            date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Jun);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("Jul");
            date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Jul);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.AddCell("Aug");
            date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Aug);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            // September closes the fiscal year and is the last of the twelve rows.
            date_DataTable_Table.AddCell("Sep");
            date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Sep);
            date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
            date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

            date_DataTable_Table.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc

            document.Add(date_DataTable_Table); // Add table to document

            document.Add(new Paragraph(" "));

            //-----------------------------------------------------------------------------
            titleBold = new Phrase();
            titleBold.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
            Paragraph titleBold2 = new Paragraph(titleBold);
            titleBold2.SetAlignment("Justify");
            document.Add(titleBold2);

            document.Add(new Paragraph(" "));

            // The breakdown table below is the same two-column layout as in the monthly report,
            // filled from data.breakdownpdf.
            decimal total = Convert.ToDecimal(data.breakdownpdf.FirstLastDay.ToString());

            // second DataTable Table
            PdfPTable additionalTable = new PdfPTable(2);

            additionalTable.AddCell("Breakfast");
            additionalTable.AddCell("$" + data.breakdownpdf.Breakfast);

            additionalTable.AddCell("Lunch");
            additionalTable.AddCell("$" + data.breakdownpdf.Lunch);

            additionalTable.AddCell("Dinner");
            additionalTable.AddCell("$" + data.breakdownpdf.Dinner);

            additionalTable.AddCell("Incidentals");
            additionalTable.AddCell("$" + data.breakdownpdf.Incidental);

            additionalTable.AddCell("M&IE Total");
            // As in the monthly report, the total is printed as stored and not summed from the
            // meal rows.
            additionalTable.AddCell("$" + data.breakdownpdf.Total);

            additionalTable.AddCell("First and Last Day");
            additionalTable.AddCell("$" + string.Format("{0:n}", total));

            additionalTable.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
            document.Add(additionalTable); // Add table to document

            document.Add(new Paragraph(" "));
            //-----------------------------------------------------------------------------

            titleBold = new Phrase();
            titleBold.Add(new Chunk("Definitions", standardFont));
            titleBold2 = new Paragraph(titleBold);
            titleBold2.SetAlignment("Justify");
            document.Add(titleBold2);

            document.Add(new Paragraph(" "));

            titleBold = new Phrase();
            titleBold.Add(new Chunk("M&IE (Full Day)", standardFont));
            titleBold.Add(" - the full daily amount received for a single calendar day " +
                "of travel when that day is neither the first nor last day of travel.");
            Paragraph titleBold3 = new Paragraph(titleBold);
            document.Add(titleBold3);

            document.Add(new Paragraph(" "));

            col3 = new Phrase();
            col3.Add(new Chunk("M&IE (First & Last Day)", standardFont));
            col3.Add(" - amount received on the first and last day of travel and equals 75% of total M&IE.");
            Paragraph titleBold5 = new Paragraph(col3);
            document.Add(titleBold5);

            document.Add(new Paragraph(" "));

            col3 = new Phrase();
            col3.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
            col3.Add(" - amounts for specific meals are provided should you need to deduct any of those meals " +
                "from your trip voucher. For example, if your trip includes meals that are already paid for by the government (such as through a registration fee for a conference), you may need to deduct those meals from your voucher. " +
                "Refer to FTR §301-11.18 for specific guidance.");
            Paragraph titleBold6 = new Paragraph(col3);
            document.Add(titleBold6);
            // Close comes straight after the last definition, with no trailing spacer or link.
            document.Close();

        }

        /// <summary>
        /// On Android the report is not built here: the data and the fixed file name go to the
        /// platform downloader, and what happens next is up to that implementation. On other
        /// platforms the monthly layout is written to PerDiem_Data_Monthly.pdf in the documents
        /// folder.
        /// </summary>
        public void GeneratePerDiem_PDF_Monthly(UseLocationPage data)
        {
            // RuntimePlatform is compared with the literal "Android"; every other platform takes
            // the else branch.
            if (Device.RuntimePlatform == "Android")
            {
                downloader.DownloadFile(data, "PerDiem_Data_Monthly.pdf");
            }
            else
            {
                using FileStream fileStream = new FileStream(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PerDiem_Data_Monthly.pdf"),
                    FileMode.Create, FileAccess.ReadWrite);
                // The output path combines the documents folder with a fixed name, and
                // FileMode.Create truncates any existing file, so each export overwrites the
                // previous one. The using releases the stream when the else block ends.
                Document document = new Document();
                PdfWriter writer = PdfWriter.GetInstance(document, fileStream);

                //Open the PDF document
                document.Open();

                Uri uri = new Uri(LogoUrl);
                var logo = Image.GetInstance(uri);
                logo.ScalePercent(24f);
                document.Add(logo);
                document.Add(new Paragraph(" "));

                //Set the default font. You can set different ones for the title
                //and the body if you wish
                Font standardFont = FontFactory.GetFont("Helvetica-Bold", 12);

                Phrase titleBold = new Phrase();
                // From here the monthly body matches GenerateMonthlyDocOnly step for step, so a
                // layout change must be made in both places to keep them alike.
                titleBold.Add(new Chunk("GALVIVO Monthly Per Diem Rates", standardFont));
                Paragraph title = new Paragraph(titleBold);
                title.SetAlignment("Justify");
                document.Add(title);
                document.Add(new Paragraph(" "));

                Phrase location = new Phrase();
                location.Add(new Chunk(data.locationpdf, standardFont));

                Phrase month = new Phrase();
                month.Add(new Chunk(data.monthlabelpdf, standardFont));

                Paragraph locationLine = new Paragraph(location);
                Paragraph monthLine = new Paragraph(month);
                title.SetAlignment("Justify");
                document.Add(locationLine);
                document.Add(new Paragraph(" "));
                document.Add(monthLine);
                document.Add(new Paragraph(" "));

                // Three columns again: a header row and a single value row.
                PdfPTable date_DataTable_Table = new PdfPTable(3);

                titleBold = new Phrase();
                titleBold.Add(new Chunk("Lodging", standardFont));
                date_DataTable_Table.AddCell(titleBold);

                Phrase col2 = new Phrase();
                col2.Add(new Chunk("M&IE (Full Rate)", standardFont));
                date_DataTable_Table.AddCell(col2);

                Phrase col3 = new Phrase();
                col3.Add(new Chunk("M&IE (First and Last Day)", standardFont));
                date_DataTable_Table.AddCell(col3);

                // Date DataTable Table
                date_DataTable_Table.AddCell("$" + data.LodgingMealspdf.Lodging);
                date_DataTable_Table.AddCell("$" + data.LodgingMealspdf.Meals);
                // The same 75% calculation on an unformatted ToString, so a whole result such as
                // 48 prints without decimals while 44.25 keeps them.
                date_DataTable_Table.AddCell("$" + ((short.Parse(data.LodgingMealspdf.Meals)) * 0.75).ToString());

                date_DataTable_Table.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
                document.Add(date_DataTable_Table); // Add table to document

                document.Add(new Paragraph(" "));

                //-----------------------------------------------------------------------------
                titleBold = new Phrase();
                titleBold.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
                Paragraph titleBold2 = new Paragraph(titleBold);
                titleBold2.SetAlignment("Justify");
                document.Add(titleBold2);

                document.Add(new Paragraph(" "));

                // Parsed with the current culture, then printed with {0:n} in the last breakdown
                // row.
                decimal total = Convert.ToDecimal(data.breakdownpdf.FirstLastDay.ToString());

                // second DataTable Table
                PdfPTable additionalTable = new PdfPTable(2);

                additionalTable.AddCell("Breakfast");
                additionalTable.AddCell("$" + data.breakdownpdf.Breakfast);

                additionalTable.AddCell("Lunch");
                additionalTable.AddCell("$" + data.breakdownpdf.Lunch);

                additionalTable.AddCell("Dinner");
                additionalTable.AddCell("$" + data.breakdownpdf.Dinner);

                additionalTable.AddCell("Incidentals");
                additionalTable.AddCell("$" + data.breakdownpdf.Incidental);

                additionalTable.AddCell("M&IE Total");
                additionalTable.AddCell("$" + data.breakdownpdf.Total);

                additionalTable.AddCell("First and Last Day");
                additionalTable.AddCell("$" + string.Format("{0:n}", total));

                additionalTable.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
                document.Add(additionalTable); // Add table to document

                document.Add(new Paragraph(" "));
                document.Add(new Paragraph(" "));
                //-----------------------------------------------------------------------------

                titleBold = new Phrase();
                titleBold.Add(new Chunk("Definitions", standardFont));
                titleBold2 = new Paragraph(titleBold);
                titleBold2.SetAlignment("Justify");
                document.Add(titleBold2);

                document.Add(new Paragraph(" "));

                titleBold = new Phrase();
                titleBold.Add(new Chunk("M&IE (Full Day)", standardFont));
                titleBold.Add(" - the full daily amount received for a single calendar day " +
                    "of travel when that day is neither the first nor last day of travel.");
                Paragraph titleBold3 = new Paragraph(titleBold);
                document.Add(titleBold3);

                document.Add(new Paragraph(" "));

                col3 = new Phrase();
                col3.Add(new Chunk("M&IE (First & Last Day)", standardFont));
                col3.Add(" - amount received on the first and last day of travel and equals 75% of total M&IE.");
                Paragraph titleBold5 = new Paragraph(col3);
                document.Add(titleBold5);

                document.Add(new Paragraph(" "));

                col3 = new Phrase();
                col3.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
                col3.Add(" - amounts for specific meals are provided should you need to deduct any of those meals " +
                    "from your trip voucher. For example, if your trip includes meals that are already paid for by the government (such as through a registration fee for a conference), you may need to deduct those meals from your voucher. " +
                    "Refer to FTR §301-11.18 for specific guidance.");
                Paragraph titleBold6 = new Paragraph(col3);
                document.Add(titleBold6);

                document.Add(new Paragraph(" "));

                //print link in new tab
                Chunk linkData = new Chunk("View GALVIVO.gov");
                linkData.SetAnchor("http://galvivo.gov/");
                var link = new Paragraph();
                link.Add(linkData);
                link.SetAlignment("Justify");
                document.Add(link);

                // Close finishes the PDF before the using releases the file stream at the end of
                // the else block.
                document.Close();
            }
        }

        /// <summary>
        /// On Android this passes the data and PerDiem_Data_DateRange.pdf to the downloader. On
        /// other platforms it builds the date range layout here and writes it to the documents
        /// folder, ending after the definitions with no link paragraph.
        /// </summary>
        public void GeneratePerDiem_PDF_DateRange(UseLocationPage data)
        {
            // The same literal platform check as the monthly export; only Android delegates.
            if (Device.RuntimePlatform == "Android")
            {
                downloader.DownloadFile(data, "PerDiem_Data_DateRange.pdf");
            }
            else
            {
                using FileStream fileStream = new FileStream(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PerDiem_Data_DateRange.pdf"),
                    FileMode.Create, FileAccess.ReadWrite);
                Document document = new Document();
                PdfWriter writer = PdfWriter.GetInstance(document, fileStream);

                //Open the PDF document
                document.Open();

                Uri uri = new Uri(LogoUrl);
                var logo = Image.GetInstance(uri);
                logo.ScalePercent(24f);
                document.Add(logo);
                document.Add(new Paragraph(" "));

                //Set the default font. You can set different ones for the title
                //and the body if you wish
                Font standardFont = FontFactory.GetFont("Helvetica-Bold", 12);

                Phrase titleBold = new Phrase();
                titleBold.Add(new Chunk("GALVIVO Per Diem Rates for a Date Range", standardFont));
                Paragraph title = new Paragraph(titleBold);
                title.SetAlignment("Justify");
                document.Add(title);
                document.Add(new Paragraph(" "));

                Phrase location = new Phrase();
                location.Add(new Chunk(data.locationpdf + ", " + data.tripDatesPDF.start.ToString("MMMM dd',' yyyy") + " - " + data.tripDatesPDF.end.ToString("MMMM dd',' yyyy"), standardFont));
                Paragraph locationLine = new Paragraph(location);

                locationLine.SetAlignment("Justify");
                document.Add(locationLine);
                document.Add(new Paragraph(" "));

                PdfPTable table = new PdfPTable(4);

                titleBold = new Phrase();
                titleBold.Add(new Chunk("Month", standardFont));
                table.AddCell(titleBold);

                Phrase col2 = new Phrase();
                col2.Add(new Chunk("Daily Rate", standardFont));
                table.AddCell(col2);

                Phrase col3 = new Phrase();
                col3.Add(new Chunk("# of Nights", standardFont));
                table.AddCell(col3);

                Phrase col4 = new Phrase();
                col4.Add(new Chunk("Lodging Total", standardFont));
                table.AddCell(col4);

                // Date DataTable Table
                foreach (KeyValuePair<String, int> kvp in data.lodgingByMonthPDF)
                {
                    String[] temp = kvp.Key.Split(new string[] { " " }, StringSplitOptions.None);

                    // The Month column shows only the key's text up to its first space.
                    table.AddCell(temp[0]);

                    decimal lodgingPrice = Convert.ToDecimal(kvp.Value.ToString());
                    table.AddCell("$" + string.Format("{0:n}", lodgingPrice));

                    // The first month's nights also count the first day.
                    table.AddCell((data.nightsByMonthPDF[kvp.Key] + (kvp.Key == data.mieByMonthPDF.First().Key ? 1 : 0)).ToString());

                    // These lookups need the same keys in nightsByMonthPDF and
                    // lodgingTotalByMonthPDF as in lodgingByMonthPDF, and a non-empty
                    // mieByMonthPDF for the First() call above.
                    decimal lodgingTotal = Convert.ToDecimal(data.lodgingTotalByMonthPDF[kvp.Key].ToString());
                    table.AddCell("$" + string.Format("{0:n}", lodgingTotal));
                }

                table.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
                document.Add(table); // Add table to document

                document.Add(new Paragraph(" "));

                decimal totalValue = Convert.ToDecimal(data.maxLodgingTotalPDF.ToString());
                document.Add(new Paragraph("Max Lodging Total: $" + string.Format("{0:n}", totalValue)));

                document.Add(new Paragraph(" "));

                //-----------------------------------------------------------------------------
                PdfPTable table2 = new PdfPTable(4);

                titleBold = new Phrase();
                titleBold.Add(new Chunk("Type of Day", standardFont));
                table2.AddCell(titleBold);

                col2 = new Phrase();
                col2.Add(new Chunk("Daily Rate", standardFont));
                table2.AddCell(col2);

                col3 = new Phrase();
                col3.Add(new Chunk("# of Days", standardFont));
                table2.AddCell(col3);

                col4 = new Phrase();
                col4.Add(new Chunk("M&IE Total", standardFont));
                table2.AddCell(col4);

                // first Day M&IE Data 
                table2.AddCell("First Day, " + data.shortMonth[data.tripDatesPDF.start.Month]);
                decimal value1 = Convert.ToDecimal(data.firstDayPDF.ToString());
                table2.AddCell("$" + string.Format("{0:n}", value1));
                table2.AddCell("1");
                table2.AddCell("$" + string.Format("{0:n}", value1));

                foreach (KeyValuePair<String, short> kvp in data.mieByMonthPDF)
                {
                    var Key = kvp.Key;
                    var Value = kvp.Value;

                    // The product uses the count before it is clamped, which is why it gets its
                    // own clamp further down. A count of -1 at a rate of 64 gives -64, shown as
                    // "$0.00".
                    int total_by_meal = Value * (data.nightsByMonthPDF[kvp.Key]);

                    table2.AddCell("Full Day, " + Key.Substring(0, Key.Length - 4));

                    decimal mieFullDayValue = Convert.ToDecimal(Value.ToString());
                    table2.AddCell("$" + string.Format("{0:n}", mieFullDayValue));
                    // Clamping changes data.nightsByMonthPDF in place, so a negative entry stays 0
                    // for anything that reads the dictionary afterwards.
                    if (data.nightsByMonthPDF[kvp.Key] < 0)
                    {
                        data.nightsByMonthPDF[kvp.Key] = 0;
                    }
                    table2.AddCell((data.nightsByMonthPDF[kvp.Key]).ToString());
                    if (total_by_meal < 0)
                    {
                        total_by_meal = 0;
                    }
                    decimal totalByMeal = Convert.ToDecimal(total_by_meal.ToString());
                    table2.AddCell("$" + string.Format("{0:n}", totalByMeal));
                }

                //add last day
                decimal value3 = Convert.ToDecimal(data.lastDayPDF.ToString());
                table2.AddCell("Last Day, " + data.shortMonth[data.tripDatesPDF.end.Month]);
                table2.AddCell("$" + string.Format("{0:n}", value3));
                table2.AddCell("1");
                table2.AddCell("$" + string.Format("{0:n}", value3));

                table2.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
                document.Add(table2); // Add table to document
                //-----------------------------------------------------------------------------

                document.Add(new Paragraph(" "));

                decimal value4 = Convert.ToDecimal(data.MIETotalPDF.ToString());
                document.Add(new Paragraph("M&IE Total: $" + string.Format("{0:n}", value4)));

                document.Add(new Paragraph(" "));

                decimal value5 = Convert.ToDecimal(data.maxTripAllowancePDF.ToString());
                document.Add(new Paragraph("Max Trip Allowance: $" + string.Format("{0:n}", value5)));

                document.Add(new Paragraph(" "));

                //table BreakdownYearTable
                PdfPTable BreakdownYearTable = new PdfPTable(data.number_of_yearspdf.Count + 1);

                // One heading column plus one per year, matching the loops that follow;
                // number_of_yearspdf and MieBreakdownAllPDF must line up by index.
                BreakdownYearTable.AddCell("Meal");
                for (int i = 0; i < data.number_of_yearspdf.Count; i++)
                {
                    BreakdownYearTable.AddCell("FY " + data.number_of_yearspdf[i].ToString());
                }

                BreakdownYearTable.AddCell("Breakfast");

                for (int i = 0; i < data.number_of_yearspdf.Count; i++)
                {
                    decimal breakfastValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Breakfast.ToString());
                    BreakdownYearTable.AddCell("$" + string.Format("{0:n}", breakfastValue));
                }

                BreakdownYearTable.AddCell("Lunch");

                for (int i = 0; i < data.number_of_yearspdf.Count; i++)
                {
                    decimal lunchValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Lunch.ToString());
                    BreakdownYearTable.AddCell("$" + string.Format("{0:n}", lunchValue));
                }

                BreakdownYearTable.AddCell("Dinner");

                for (int i = 0; i < data.number_of_yearspdf.Count; i++)
                {
                    decimal dinnerValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Dinner.ToString());
                    BreakdownYearTable.AddCell("$" + string.Format("{0:n}", dinnerValue));
                }

                BreakdownYearTable.AddCell("Incidentals");

                for (int i = 0; i < data.number_of_yearspdf.Count; i++)
                {
                    decimal incidentalsValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Incidental.ToString());
                    BreakdownYearTable.AddCell("$" + string.Format("{0:n}", incidentalsValue));
                }

                BreakdownYearTable.AddCell("M&IE Total");

                for (int i = 0; i < data.number_of_yearspdf.Count; i++)
                {
                    decimal totalValue1 = Convert.ToDecimal(data.MieBreakdownAllPDF[i].Total.ToString());
                    BreakdownYearTable.AddCell("$" + string.Format("{0:n}", totalValue1));
                }

                BreakdownYearTable.AddCell("First and Last Day");

                for (int i = 0; i < data.number_of_yearspdf.Count; i++)
                {
                    decimal firstLastDayValue = Convert.ToDecimal(data.MieBreakdownAllPDF[i].FirstLastDay.ToString());
                    BreakdownYearTable.AddCell("$" + string.Format("{0:n}", firstLastDayValue));
                }

                BreakdownYearTable.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc

                document.Add(BreakdownYearTable);

                document.Add(new Paragraph(" "));

                //-----------------------------------------------------------------------------

                titleBold = new Phrase();
                titleBold.Add(new Chunk("Definitions", standardFont));
                Paragraph titleBold2 = new Paragraph(titleBold);
                titleBold2.SetAlignment("Justify");
                document.Add(titleBold2);

                document.Add(new Paragraph(" "));

                titleBold = new Phrase();
                titleBold.Add(new Chunk("M&IE (Full Day)", standardFont));
                titleBold.Add(" - the full daily amount received for a single calendar day " +
                    "of travel when that day is neither the first nor last day of travel.");
                Paragraph titleBold3 = new Paragraph(titleBold);
                document.Add(titleBold3);

                document.Add(new Paragraph(" "));

                col3 = new Phrase();
                col3.Add(new Chunk("M&IE (First & Last Day)", standardFont));
                col3.Add(" - amount received on the first and last day of travel and equals 75% of total M&IE.");
                Paragraph titleBold5 = new Paragraph(col3);
                document.Add(titleBold5);

                document.Add(new Paragraph(" "));

                col3 = new Phrase();
                col3.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
                col3.Add(" - amounts for specific meals are provided should you need to deduct any of those meals " +
                    "from your trip voucher. For example, if your trip includes meals that are already paid for by the government (such as through a registration fee for a conference), you may need to deduct those meals from your voucher. " +
                    "Refer to FTR §301-11.18 for specific guidance.");
                Paragraph titleBold6 = new Paragraph(col3);
                document.Add(titleBold6);

                document.Close();
            }
        }

        /// <summary>
        /// On Android this passes the data and PerDiem_Data_FiscalYear.pdf to the downloader. On
        /// other platforms it builds the fiscal-year layout here into the documents folder,
        /// replacing any earlier file of that name.
        /// </summary>
        public void GeneratePerDiem_PDF_FiscalYear(UseLocationPage data)
        {
            if (Device.RuntimePlatform == "Android")
            {
                downloader.DownloadFile(data, "PerDiem_Data_FiscalYear.pdf");
            }
            else
            {
                using FileStream fileStream = new FileStream(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PerDiem_Data_FiscalYear.pdf"),
                    FileMode.Create, FileAccess.ReadWrite);
                Document document = new Document();
                PdfWriter writer = PdfWriter.GetInstance(document, fileStream);

                //Open the PDF document
                document.Open();

                Uri uri = new Uri(LogoUrl);
                var logo = Image.GetInstance(uri);
                logo.ScalePercent(24f);
                document.Add(logo);
                document.Add(new Paragraph(" "));

                //Set the default font. You can set different ones for the title
                //and the body if you wish
                Font standardFont = FontFactory.GetFont("Helvetica-Bold", 12);

                Phrase titleBold = new Phrase();
                titleBold.Add(new Chunk("GALVIVO Fiscal Year Per Diem Rates", standardFont));
                Paragraph title = new Paragraph(titleBold);
                title.SetAlignment("Justify");
                document.Add(title);
                document.Add(new Paragraph(" "));

                Phrase location_Month = new Phrase();
                location_Month.Add(new Chunk(data.locationpdf + ", " + data.monthlabelpdf, standardFont));
                Paragraph locationMonthLine = new Paragraph(location_Month);

                title.SetAlignment("Justify");
                document.Add(locationMonthLine);
                document.Add(new Paragraph(" "));

                PdfPTable date_DataTable_Table = new PdfPTable(5);

                titleBold = new Phrase();
                titleBold.Add(new Chunk("Month", standardFont));
                date_DataTable_Table.AddCell(titleBold);

                Phrase col2 = new Phrase();
                col2.Add(new Chunk("Year", standardFont));
                date_DataTable_Table.AddCell(col2);

                Phrase col3 = new Phrase();
                col3.Add(new Chunk("Lodging", standardFont));
                date_DataTable_Table.AddCell(col3);

                Phrase col4 = new Phrase();
                col4.Add(new Chunk("M&IE (Full Day)", standardFont));
                date_DataTable_Table.AddCell(col4);

                Phrase col5 = new Phrase();
                col5.Add(new Chunk("M&IE (First and Last Day)", standardFont));
                date_DataTable_Table.AddCell(col5);

                // The three months that open the fiscal year carry PreviousYearpdf; the other nine
                // carry FiscalSearchYearpdf.
                date_DataTable_Table.AddCell("Oct");
                date_DataTable_Table.AddCell(data.PreviousYearpdf);

                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Oct);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);

                // Computed once from App.FiscalCurrentDestination.Meals and reused in all twelve
                // rows, so a rate of "59" prints as "$44.25" for every month.
                decimal value = Convert.ToDecimal(short.Parse(App.FiscalCurrentDestination.Meals) * 0.75);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Nov");
                date_DataTable_Table.AddCell(data.PreviousYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Nov);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Dec");
                date_DataTable_Table.AddCell(data.PreviousYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Dec);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Jan");
                date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Jan);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Feb");
                date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Feb);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Mar");
                date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Mar);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Apr");
                date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Apr);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("May");
                date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.May);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Jun");
                date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Jun);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Jul");
                date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Jul);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Aug");
                date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Aug);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.AddCell("Sep");
                date_DataTable_Table.AddCell(data.FiscalSearchYearpdf);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Sep);
                date_DataTable_Table.AddCell("$" + data.FiscalCurrentDestinationPDF.Meals);
                date_DataTable_Table.AddCell("$" + string.Format("{0:n}", value));

                date_DataTable_Table.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc

                document.Add(date_DataTable_Table); // Add table to document

                document.Add(new Paragraph(" "));

                //-----------------------------------------------------------------------------
                titleBold = new Phrase();
                titleBold.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
                Paragraph titleBold2 = new Paragraph(titleBold);
                titleBold2.SetAlignment("Justify");
                document.Add(titleBold2);

                document.Add(new Paragraph(" "));

                decimal total = Convert.ToDecimal(data.breakdownpdf.FirstLastDay.ToString());

                // second DataTable Table
                PdfPTable additionalTable = new PdfPTable(2);

                additionalTable.AddCell("Breakfast");
                additionalTable.AddCell("$" + data.breakdownpdf.Breakfast);

                additionalTable.AddCell("Lunch");
                additionalTable.AddCell("$" + data.breakdownpdf.Lunch);

                additionalTable.AddCell("Dinner");
                additionalTable.AddCell("$" + data.breakdownpdf.Dinner);

                additionalTable.AddCell("Incidentals");
                additionalTable.AddCell("$" + data.breakdownpdf.Incidental);

                additionalTable.AddCell("M&IE Total");
                additionalTable.AddCell("$" + data.breakdownpdf.Total);

                additionalTable.AddCell("First and Last Day");
                additionalTable.AddCell("$" + string.Format("{0:n}", total));

                additionalTable.HorizontalAlignment = Element.ALIGN_LEFT;  // Align Date Data to Left of Doc
                document.Add(additionalTable); // Add table to document

                document.Add(new Paragraph(" "));
                //-----------------------------------------------------------------------------

                titleBold = new Phrase();
                titleBold.Add(new Chunk("Definitions", standardFont));
                titleBold2 = new Paragraph(titleBold);
                titleBold2.SetAlignment("Justify");
                document.Add(titleBold2);

                document.Add(new Paragraph(" "));

                titleBold = new Phrase();
                titleBold.Add(new Chunk("M&IE (Full Day)", standardFont));
                titleBold.Add(" - the full daily amount received for a single calendar day " +
                    "of travel when that day is neither the first nor last day of travel.");
                Paragraph titleBold3 = new Paragraph(titleBold);
                document.Add(titleBold3);

                document.Add(new Paragraph(" "));

                col3 = new Phrase();
                col3.Add(new Chunk("M&IE (First & Last Day)", standardFont));
                col3.Add(" - amount received on the first and last day of travel and equals 75% of total M&IE.");
                Paragraph titleBold5 = new Paragraph(col3);
                document.Add(titleBold5);

                document.Add(new Paragraph(" "));

                col3 = new Phrase();
                col3.Add(new Chunk("M&IE Allowance Breakdown", standardFont));
                col3.Add(" - amounts for specific meals are provided should you need to deduct any of those meals " +
                    "from your trip voucher. For example, if your trip includes meals that are already paid for by the government (such as through a registration fee for a conference), you may need to deduct those meals from your voucher. " +
                    "Refer to FTR §301-11.18 for specific guidance.");
                Paragraph titleBold6 = new Paragraph(col3);
                document.Add(titleBold6);
                // As in GenerateFiscalYearDocOnly, the document closes straight after the last
                // definition.
                document.Close();
            }
        }
    }

    /// <summary>
    /// The LGPL port's Phrase takes only elements, so a string is added as a Chunk in the
    /// phrase's own font.
    /// </summary>
    static class PhraseExtensions
    {
        /// <summary>
        /// Returns whatever Phrase.Add reports for the new chunk. The chunk takes phrase.Font at
        /// the time of the call, so text added this way follows the phrase's font even when earlier
        /// chunks carry their own bold font. That is how the definition paragraphs mix a bold term
        /// with plain text.
        /// </summary>
        public static bool Add(this Phrase phrase, string text)
        {
            return phrase.Add(new Chunk(text, phrase.Font));
        }
    }
}
