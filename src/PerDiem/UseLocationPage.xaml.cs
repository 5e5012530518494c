using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Net;
using Xamarin.Essentials;
using System.Threading.Tasks;
using PerDiem.Services;

namespace PerDiem
{
	public partial class UseLocationPage : ContentPage
	{

        

        /// <summary>
        /// Starts both tabs on today's month. SearchDate drives the month tab and SearchYear, a
        /// separate copy, drives the fiscal-year tab, so their arrows move independently. The range
        /// dates start unset.
        /// </summary>
        public UseLocationPage()
		{
			InitializeComponent();

            DateTime today = DateTime.Today;
            // The day is pinned to 1 so that repeated AddMonths never clamps. From day 31 of month
            // 1, one step would land on day 28 or 29, and every later month would then keep that
            // day.
            SearchDate = new DateTime(today.Year, today.Month, 1);
            SearchYear = SearchDate;

            DateRangeStart = null;
            DateRangeEnd = null;
            MonthLabel.Text = longMonth[SearchDate.Month] + " " + SearchDate.Year;
            // If SearchYear falls in month 11 of year Y, the label reads "FY" followed by Y+1,
            // because months 10 to 12 belong to the next fiscal year.
            FiscalYearLabel.Text = "FY " + CalendarDateToFiscalYear(SearchYear);

            EditLocationRow.BackgroundColor = new Color(255, 255, 255, .5);
        }

        /// <summary>
        /// Returns the fiscal year as text. Months 10 to 12 count toward the next calendar year,
        /// and months 1 to 9 toward their own. A date in month 11 of year Y gives Y+1, and one in
        /// month 9 gives Y. Only Month and Year are read, so the day and time never matter.
        /// </summary>
        private string CalendarDateToFiscalYear(DateTime calendarDate)
        {
            if (calendarDate.Month < 10)
                return calendarDate.Year.ToString();
            return calendarDate.AddYears(1).Year.ToString();
        }

        /// <summary>
        /// Postal code of the last geocoded device position, set in GetCurentLocation. The month
        /// arrows use it as the last fallback when the city, state and county searches find no
        /// destination.
        /// </summary>
        private string placemarkZipCode;

        private void OnFileDownloaded(object sender, DownloadEventArgs e) { }
        private void DownloadClicked(object sender, EventArgs e) { }
        /// <summary>
        /// First day of the month shown on the month tab. Its month abbreviation is also used for
        /// the meal breakdown lookups in the fiscal-year and range code.
        /// </summary>
        private DateTime SearchDate;
        /// <summary>
        /// A first-of-month date that the fiscal-year arrows move a whole year at a time. Only its
        /// fiscal year is ever read.
        /// </summary>
        private DateTime SearchYear;
        /// <summary>
        /// Fiscal year text of the date last stepped to. Each arrow handler and
        /// PopulateFiscalYearTab overwrite it before reading it.
        /// </summary>
        private string FiscalSearchYear;
        private DateTime? DateRangeStart;
        private DateTime? DateRangeEnd;

        /// <summary>
        /// Index 0 is empty so that DateTime.Month, 1 to 12, indexes the names directly. shortMonth
        /// has the same layout, and its abbreviations are also the month argument passed to
        /// GetLodgingMealsByMonth.
        /// </summary>
        static string[] longMonth = { "", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        public string[] shortMonth = {"", "Jan", "Feb", "Mar", "Apr", "May", "Jun",
                                      "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};
        /// <summary>
        /// This public field and the others down to FiscalCurrentDestinationPDF are filled on
        /// separate UseLocationPage instances, which become the BindingContext of the PDF and email
        /// buttons. The send handlers read that instance back from the button and pass it on. On
        /// the page actually shown, these fields keep their defaults.
        /// </summary>
        public MonthLodgingMeals LodgingMealspdf;
        public MIEBreakdown breakdownpdf;
        public string locationpdf;
        public string monthlabelpdf;
 
        public DateRange tripDatesPDF;
        /// <summary>
        /// The range dictionaries are keyed by month text: the short month name, a space and the
        /// calendar year. This keeps the same month of two different years apart.
        /// </summary>
        public Dictionary<string, int> lodgingByMonthPDF = new Dictionary<string, int>();
        public Dictionary<string, short> nightsByMonthPDF = new Dictionary<string, short>();
        public Dictionary<string, int> lodgingTotalByMonthPDF = new Dictionary<string, int>();
        public Dictionary<string, short> mieByMonthPDF = new Dictionary<string, short>();
        public float firstDayPDF;
        public float lastDayPDF;
        public int maxLodgingTotalPDF;
        public float MIETotalPDF;
        public float maxTripAllowancePDF;
        public List<MIEBreakdown> MieBreakdownAllPDF = new List<MIEBreakdown>();
        /// <summary>
        /// Fiscal years the trip touches, in the order the month walk in PopulateDateRangeTab finds
        /// them. MieBreakdownAllPDF holds one breakdown per entry, at the same index.
        /// </summary>
        public List<int> number_of_yearspdf = new List<int>();
        public string FiscalSearchYearpdf;
        public string PreviousYearpdf;
        public PerDiemDestinationRate FiscalCurrentDestinationPDF;
        /// <summary>
        /// Static cache from fiscal-year text to the destination ID recorded for that year, shared
        /// by every instance, carrier pages included. The lookups check it first, so a year
        /// resolved once is not searched again. CurrentLocationSet and NewLocationSelected replace
        /// it with one entry for the current destination's year; otherwise entries are only added.
        /// </summary>
        private static Dictionary<string, string> IDForLocationByYear = new Dictionary<string, string>();

        #region On Click Events

        /// <summary>
        /// Resets both tabs to today's month and clears the range before opening SearchPage, so the
        /// page comes back at a known date whatever was being browsed before. The arrows are also
        /// made visible again.
        /// </summary>
        private async void DestinationCityState_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("EditDestination_Tapped");
            DateTime today = DateTime.Today;
            SearchDate = new DateTime(today.Year, today.Month, 1);
            SearchYear = SearchDate;
            DateRangeStart = null;
            DateRangeEnd = null;
            MonthLabel.Text = longMonth[SearchDate.Month] + " " + SearchDate.Year;
            FiscalYearLabel.Text = "FY " + CalendarDateToFiscalYear(SearchYear);
            // The dates are back at today's month, so the arrows show again; OnAppearing hides
            // the forward ones that would pass the local data.
            DecreaseMonth.IsVisible = IncreaseMonth.IsVisible = DecreaseFiscalYear.IsVisible = IncreaseFiscalYear.IsVisible = true;
            // SearchPage receives the fiscal year of the SearchDate that was just reset, which is
            // the current fiscal year.
            await Navigation.PushAsync(new SearchPage(CalendarDateToFiscalYear(SearchDate)));
        }

        /// <summary>
        /// Same steps as DestinationCityState_Clicked, down to the analytics event name.
        /// </summary>
        private async void EditDestinationCityState_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("EditDestination_Tapped");
            DateTime today = DateTime.Today;
            SearchDate = new DateTime(today.Year, today.Month, 1);
            SearchYear = SearchDate;
            DateRangeStart = null;
            DateRangeEnd = null;
            MonthLabel.Text = longMonth[SearchDate.Month] + " " + SearchDate.Year;
            FiscalYearLabel.Text = "FY " + CalendarDateToFiscalYear(SearchYear);
            // The dates are back at today's month, so the arrows show again; OnAppearing hides
            // the forward ones that would pass the local data.
            DecreaseMonth.IsVisible = IncreaseMonth.IsVisible = DecreaseFiscalYear.IsVisible = IncreaseFiscalYear.IsVisible = true;
            await Navigation.PushAsync(new SearchPage(CalendarDateToFiscalYear(SearchDate)));

        }


        /// <summary>
        /// Only one tab layout is visible at a time: each tab button activates its own tab and
        /// deactivates the other two. Deactivating the range tab also drops that tab's message
        /// subscriptions.
        /// </summary>
        private void MonthlyButton_Clicked(object sender, EventArgs e)
        {
           
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("MonthlyTab_Tapped");
            ActivateMonthlyTab();
            DeactivateDateRangeTab();
            DeactivateFiscalYearTab();
        }

        /// <summary>
        /// ActivateDateRangeTab runs before RangeSelectionPage opens, so this page is already
        /// subscribed to DateRangeSet while the selection page is shown. Without a destination, the
        /// tab still switches but no selection page opens.
        /// </summary>
        private async void RangeButton_Clicked(object sender, EventArgs e)
        {

            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("DateRangeTab_Tapped");
            DeactivateMonthlyTab();
            DeactivateFiscalYearTab();
            ActivateDateRangeTab();
            if (App.CurrentDestination == null)
                await DisplayAlert("", "Please select a destination first.", "OK");
            else
            {
                RangeSelectionPage page = new RangeSelectionPage();
                // Pushed modally without animation. PushModalAsync finishes once the page is
                // shown, not when dates are chosen.
                await Navigation.PushModalAsync(page, false);
            }
        }

        private void FiscalButton_Clicked(object sender, EventArgs e)
        {

            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("FiscalButtonTab_Tapped");
            ActivateFiscalYearTab();
            DeactivateMonthlyTab();
            DeactivateDateRangeTab();
        }

        /// <summary>
        /// Asks for a subject through InputBox. Cancel gives null and the handler ends without a
        /// message, while OK on an empty entry gives the alert below. FeatureNotSupportedException
        /// is caught before Exception, because a catch for the base type placed first would take
        /// it.
        /// </summary>
        private async void SendEmail_Tapped(object sender, EventArgs e)
        {
            var monthlyButton = (Button)sender;
            var usLoc = monthlyButton.BindingContext;

            try
            {
                // InputBox pushes its own modal page, and this await resumes only after OK or
                // Cancel is pressed.
                string subject = await InputBox(Navigation);
                if (subject != null)
                {
                    if (subject.Length > 0)
                    {
                        EmailGenerate email = new EmailGenerate();

                    }
                    else
                    {
                        await DisplayAlert("Email Not Sent", "There was no value in your input.",
                            "OK");

                    }
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Both catches show the full exception text from ToString, stack trace included.
                await DisplayAlert("Email Not Sent", "IOS Simulator is known to have issues with sending emails.\n\n" + fnsEx.ToString(),
                "OK");
                // Email is not supported on this device
            }
            catch (Exception fnsEx)
            {
                await DisplayAlert("Email Not Sent", fnsEx.ToString(),
               "OK");
                // Some other exception occurred
            }
        }

        /// <summary>
        /// Works only when App.CheckConnection is true; otherwise just the alert at the end is
        /// shown. The button's BindingContext is the carrier that PopulateMonthTab sets on
        /// monthlyEmail2. The as cast gives null when the context is not a UseLocationPage, and
        /// that null is passed on unchanged.
        /// </summary>
        private async void SendEmail_Tapped_Method2(object sender, EventArgs e)
        {
            var monthlyButton = (Button)sender;
            var usLoc = monthlyButton.BindingContext as UseLocationPage;
            if (App.CheckConnection())
            {
                Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("SendEmail_Monthly_Tapped");

                try
                {
                    EmailGenerate email = new EmailGenerate();

                    // Any exception from the generator ends in an alert instead of escaping this
                    // async void handler, where nothing could await or catch it.
                    email.GenerateEmailBody_Monthly_Method2(usLoc);
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    await DisplayAlert("Email Not Sent", "IOS Simulator is known to have issues with sending emails.\n\n" + fnsEx.ToString(),
                    "OK");
                    // Email is not supported on this device
                }
                catch (Exception fnsEx)
                {
                    await DisplayAlert("Email Not Sent", fnsEx.ToString(),
                   "OK");
                    // Some other exception occurred
                }
            }


            else
            {
                await DisplayAlert("Cannot send email", "You need an internet connection to send an email.", "OK");
            }
        }

        /// <summary>
        /// Same subject prompt as SendEmail_Tapped, with the same handling of Cancel, an empty OK
        /// and the two exception kinds.
        /// </summary>
        private async void SendEmail_Tapped_DateRange(object sender, EventArgs e)
        {
            var monthlyButton = (Button)sender;
            var usLoc = monthlyButton.BindingContext;

            try
            {
                string subject = await InputBox(Navigation);
                if (subject != null)
                {
                    if (subject.Length > 0)
                    {
                        EmailGenerate email = new EmailGenerate();

                    }
                    else
                    {
                        await DisplayAlert("Email Not Sent", "There was no value in your input.",
                            "OK");

                    }
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                await DisplayAlert("Email Not Sent", "IOS Simulator is known to have issues with sending emails.\n\n" + fnsEx.ToString(),
                "OK");
                // Email is not supported on this device
            }
            catch (Exception fnsEx)
            {
                await DisplayAlert("Email Not Sent", fnsEx.ToString(),
               "OK");
                // Some other exception occurred
            }
        }

        /// <summary>
        /// The range tab's carrier is set by PopulateDateRangeTab on dateRangePDF and
        /// dateRangeEmail. Apart from that, the connection check, analytics and exception alerts
        /// follow SendEmail_Tapped_Method2.
        /// </summary>
        private async void SendEmail_Tapped_DateRange_Method2(object sender, EventArgs e)
        {
            var monthlyButton = (Button)sender;
            var usLoc = monthlyButton.BindingContext as UseLocationPage;
            if (App.CheckConnection())
            {
                Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("SendEmail_DateRange_Tapped");

                try
                {
                    EmailGenerate email = new EmailGenerate();

                    email.GenerateEmailBody_DateRange_Method2(usLoc);
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    await DisplayAlert("Email Not Sent", "IOS Simulator is known to have issues with sending emails.\n\n" + fnsEx.ToString(),
                    "OK");
                    // Email is not supported on this device
                }
                catch (Exception fnsEx)
                {
                    await DisplayAlert("Email Not Sent", fnsEx.ToString(),
                   "OK");
                    // Some other exception occurred
                }
            }


            else
            {
                await DisplayAlert("Cannot send email", "You need an internet connection to send an email.", "OK");
            }
        }

        /// <summary>
        /// Same subject prompt as SendEmail_Tapped, for the fiscal-year tab.
        /// </summary>
        private async void SendEmail_Tapped_FiscalYear(object sender, EventArgs e)
        {
            var monthlyButton = (Button)sender;
            var usLoc = monthlyButton.BindingContext;

            try
            {
                string subject = await InputBox(Navigation);
                if (subject != null)
                {
                    if (subject.Length > 0)
                    {
                        EmailGenerate email = new EmailGenerate();

                    }
                    else
                    {
                        await DisplayAlert("Email Not Sent", "There was no value in your input.",
                            "OK");

                    }
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                await DisplayAlert("Email Not Sent", "IOS Simulator is known to have issues with sending emails.\n\n" + fnsEx.ToString(),
                "OK");
                // Email is not supported on this device
            }
            catch (Exception fnsEx)
            {
                await DisplayAlert("Email Not Sent", fnsEx.ToString(),
               "OK");
                // Some other exception occurred
            }
        }


        /// <summary>
        /// The fiscal carrier on FYEmail2 is set by PopulateFiscalYearTab and again by both fiscal
        /// arrow handlers, and whichever of them ran last supplies it.
        /// </summary>
        private async void SendEmail_Tapped_FiscalYear_Method2(object sender, EventArgs e)
        {
            var monthlyButton = (Button)sender;
            var usLoc = monthlyButton.BindingContext as UseLocationPage;
            if (App.CheckConnection())
            {
                Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("SendEmail_FiscalYear_Tapped");

                try
                {
                    EmailGenerate email = new EmailGenerate();

                    email.GenerateEmailBody_FiscalYear_Method2(usLoc);
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    await DisplayAlert("Email Not Sent", "IOS Simulator is known to have issues with sending emails.\n\n" + fnsEx.ToString(),
                    "OK");
                    // Email is not supported on this device
                }
                catch (Exception fnsEx)
                {
                    await DisplayAlert("Email Not Sent", fnsEx.ToString(),
                   "OK");
                    // Some other exception occurred
                }
            }


            else
            {
                await DisplayAlert("Cannot send email", "You need an internet connection to send an email.", "OK");
            }
        }


        /// <summary>
        /// The generator is called without await inside the try, so its exceptions reach the two
        /// alerts below. On success, the alert only names the file and where to find it.
        /// </summary>
        private async void SendPdf_Tapped_Monthly(object sender, EventArgs e)
        {
            var monthlyButton = (Button)sender;
            var usLoc = monthlyButton.BindingContext as UseLocationPage;
            if (App.CheckConnection())
            {
                Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("SendPDF_Monthly_Tapped");

                try
                {
                    PDFGenerate pdfGenerate = new PDFGenerate();
                    pdfGenerate.GeneratePerDiem_PDF_Monthly(usLoc);
                    // Device.RuntimePlatform selects the storage hint: Android points to the
                    // Downloads folder, and every other platform to the Files app.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await DisplayAlert("PDF generated as PerDiem_Data_Monthly.pdf", "Look in My Files > Internal Storage > Downloads to view this PDF",
                                            "OK");
                    }
                    else
                    {
                        await DisplayAlert("PDF generated as PerDiem_Data_Monthly.pdf", "Look in the Files App under PerDiem to view this PDF",
                                    "OK");
                    }
                    
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    await DisplayAlert("PDF not generated", fnsEx.ToString(),
                    "OK");
                    // PDF is not supported on this device
                }
                catch (Exception fnsEx)
                {
                    await DisplayAlert("PDF not generated", fnsEx.ToString(),
                   "OK");
                    // Some other exception occurred
                }
            }


            else
            {
                // No generation is tried at all while App.CheckConnection is false.
                await DisplayAlert("Cannot generate PDF", "You need an internet connection to generate a PDF.", "OK");
            }
        }
        /// <summary>
        /// Same flow as SendPdf_Tapped_Monthly, with the range carrier that PopulateDateRangeTab
        /// set on dateRangePDF.
        /// </summary>
        private async void SendPdf_Tapped_DateRange(object sender, EventArgs e)
        {
            var monthlyButton = (Button)sender;
            var usLoc = monthlyButton.BindingContext as UseLocationPage;
            if (App.CheckConnection())
            {
                Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("SendPDF_DateRange_Tapped");

                try
                {
                    PDFGenerate pdfGenerate = new PDFGenerate();
                    pdfGenerate.GeneratePerDiem_PDF_DateRange(usLoc);
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await DisplayAlert("PDF generated as PerDiem_Data_DateRange.pdf", "Look in My Files > Internal Storage > Downloads to view this PDF",
                                            "OK");
                    }
                    else
                    {
                        await DisplayAlert("PDF generated as PerDiem_Data_DateRange.pdf", "Look in the Files App under PerDiem to view this PDF",
                                    "OK");
                    }
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    await DisplayAlert("PDF not generated", fnsEx.ToString(),
                    "OK");
                    // PDF is not supported on this device
                }
                catch (Exception fnsEx)
                {
                    await DisplayAlert("PDF not generated", fnsEx.ToString(),
                   "OK");
                    // Some other exception occurred
                }
            }


            else
            {
                await DisplayAlert("Cannot generate PDF", "You need an internet connection to generate a PDF.", "OK");
            }
        }

        /// <summary>
        /// Same flow as SendPdf_Tapped_Monthly, with the fiscal carrier on monthlyFYPDF, which the
        /// fiscal arrows or PopulateFiscalYearTab set last.
        /// </summary>
        private async void SendPdf_Tapped_FiscalYear(object sender, EventArgs e)
        {
            var monthlyButton = (Button)sender;
            var usLoc = monthlyButton.BindingContext as UseLocationPage;
            if (App.CheckConnection())
            {
                Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("SendPDF_FiscalYear_Tapped");

                try
                {
                    PDFGenerate pdfGenerate = new PDFGenerate();
                    pdfGenerate.GeneratePerDiem_PDF_FiscalYear(usLoc);
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await DisplayAlert("PDF generated as PerDiem_Data_FiscalYear.pdf", "Look in My Files > Internal Storage > Downloads to view this PDF",
                                            "OK");
                    }
                    else
                    {
                        await DisplayAlert("PDF generated as PerDiem_Data_FiscalYear.pdf", "Look in the Files App under PerDiem to view this PDF",
                                    "OK");
                    }
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    await DisplayAlert("PDF not generated", fnsEx.ToString(),
                    "OK");
                    // PDF is not supported on this device
                }
                catch (Exception fnsEx)
                {
                    await DisplayAlert("PDF not generated", fnsEx.ToString(),
                   "OK");
                    // Some other exception occurred
                }
            }


            else
            {
                await DisplayAlert("Cannot generate PDF", "You need an internet connection to generate a PDF.", "OK");
            }
        }

        #endregion On Click Events
        #region Date Changes
        /// <summary>
        /// Moves the month tab back one month and resolves the destination for the new month's
        /// fiscal year. A cached ID for that year is used directly. Otherwise the searches run in
        /// this order: ZIPs for the city, state and county; destination IDs by those ZIPs, or by
        /// per diem ZIP data when there are none; and finally the placemark's ZIP. With no current
        /// destination, only the label and arrows change.
        /// </summary>
        private async void DecreaseMonth_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("DecreaseMonth_Tapped");
            SearchDate = SearchDate.AddMonths(-1);
            // Stepping from month 10 back to month 9 changes this from Y+1 to Y. That is the step
            // where the cache or the searches look up a different year's record.
            FiscalSearchYear = CalendarDateToFiscalYear(SearchDate);

            MonthLabel.Text = longMonth[SearchDate.Month] + " " + SearchDate.Year;
            if (App.CurrentDestination != null)
            {
                if (IDForLocationByYear.TryGetValue(FiscalSearchYear, out string id))
                {
                    // Inside one fiscal year the cached ID stays the same, so a step within the
                    // year reloads the same destination's record for the new month.
                    App.MonthCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, id);
                    PopulateMonthTab();
                }
                else
                {

                    // Search City State
                    List<USPS> USPS_DATA = App.PerDiemRepo.GetZIPsByCityStateCounty(FiscalSearchYear, new CityStateCounty
                    {
                        City = App.SearchLocation.City,
                        State = App.SearchLocation.State,
                        County = App.SearchLocation.County
                    });

                    List<PerDiemDestinationZip> perDiemData = new List<PerDiemDestinationZip>();

                    // Searching by City State destinations by various means.
                    // The others are always standard rate
                    if (USPS_DATA.Count == 0)
                        perDiemData = App.PerDiemRepo.GetDestinationIDsByPerDiemZIPs(FiscalSearchYear, new CityStateCounty
                        {
                            City = App.SearchLocation.City,
                            State = App.SearchLocation.State,
                            County = App.SearchLocation.County
                        });

                    else
                        perDiemData = App.PerDiemRepo.GetDestinationIDsByZIPs(FiscalSearchYear, USPS_DATA);
                    // Do we have a ZIP code from the placemark?
                        if (perDiemData.Count == 0 && placemarkZipCode != null)
                        {
                            // single perdiem destination by ZIP - specificed by the Placemark.
                            PerDiemDestinationRate myPerDiemData_proto = App.PerDiemRepo.GetMyLocationDetalsByZIP(FiscalSearchYear, placemarkZipCode);
                            // The placemark path yields a single destination. Its ID is wrapped in
                            // a PerDiemDestinationZip so the match handling below treats it like a
                            // search result.
                            PerDiemDestinationZip mylocation = new PerDiemDestinationZip
                            {
                                DestinationID = myPerDiemData_proto.DestinationID
                            };
                            perDiemData.Add(mylocation);
                        }






                        // With one or more matches the first is taken. The refinement page opens
                        // only when every path found nothing, and it receives that empty list.
                        if (perDiemData.Count >= 1)
                        {
                            App.MonthCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, perDiemData[0].DestinationID);
                            // Add throws on a key already present, but this branch is reached only
                            // after TryGetValue missed this year, with no await in between. The
                            // value stored is App.CurrentDestination's ID.
                            IDForLocationByYear.Add(FiscalSearchYear, App.CurrentDestination.DestinationID);
                            PopulateMonthTab();
                    }
                        else
                        {
                            // PushModalAsync returns once the page is up. "month" is one of the
                            // two tab values that DestinationIDChangedForLocation checks.
                            await Navigation.PushModalAsync(new DestinationRefinementPage(FiscalSearchYear, perDiemData, "Select Primary Destination", tab: "month"));
                        }

                    
                }
            }
            // Hides the back arrow when the month before the new one falls in a fiscal year older
            // than EarliestLocalFiscalYear. With earliest Y, reaching month 10 of Y-1 (FY Y) hides
            // it, because month 9 of Y-1 is FY Y-1. The & with its own value keeps the arrow
            // hidden until IncreaseMonth_Clicked shows it again.
            DecreaseMonth.IsVisible = DecreaseMonth.IsVisible & short.Parse(CalendarDateToFiscalYear(SearchDate.AddMonths(-1))) >= short.Parse(App.EarliestLocalFiscalYear);
            // After a step back, a later month is always available to return to.
            IncreaseMonth.IsVisible = true;
        }

        /// <summary>
        /// Mirror of DecreaseMonth_Clicked, one month forward, with the same cache check, search
        /// order, placemark fallback and refinement page.
        /// </summary>
        private async void IncreaseMonth_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("IncreaseMonth_Tapped");
            SearchDate = SearchDate.AddMonths(1);
            FiscalSearchYear = CalendarDateToFiscalYear(SearchDate);

            MonthLabel.Text = longMonth[SearchDate.Month] + " " + SearchDate.Year;
            if (App.CurrentDestination != null)
            {
                if (IDForLocationByYear.TryGetValue(FiscalSearchYear, out string id))
                {
                    App.MonthCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, id);
                    PopulateMonthTab();
                }
                else
                {

                    // Search City State
                    List<USPS> USPS_DATA = App.PerDiemRepo.GetZIPsByCityStateCounty(FiscalSearchYear, new CityStateCounty
                    {
                        City = App.SearchLocation.City,
                        State = App.SearchLocation.State,
                        County = App.SearchLocation.County
                    });

                    List<PerDiemDestinationZip> perDiemData = new List<PerDiemDestinationZip>();


                    // Searching by City State destinations by various means.
                    // The others are always standard rate
                    if (USPS_DATA.Count == 0)
                        perDiemData = App.PerDiemRepo.GetDestinationIDsByPerDiemZIPs(FiscalSearchYear, new CityStateCounty
                        {
                            City = App.SearchLocation.City,
                            State = App.SearchLocation.State,
                            County = App.SearchLocation.County
                        });

                    else
                        perDiemData = App.PerDiemRepo.GetDestinationIDsByZIPs(FiscalSearchYear, USPS_DATA);
                    if (perDiemData.Count == 0 && placemarkZipCode != null)
                    {
                        // single perdiem destination by ZIP - specificed by the Placemark.
                        PerDiemDestinationRate myPerDiemData_proto = App.PerDiemRepo.GetMyLocationDetalsByZIP(FiscalSearchYear, placemarkZipCode);
                        PerDiemDestinationZip mylocation = new PerDiemDestinationZip
                        {
                            DestinationID = myPerDiemData_proto.DestinationID
                        };
                        perDiemData.Add(mylocation);
                    }

                    if (perDiemData.Count >= 1)
                    {
                        App.MonthCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, perDiemData[0].DestinationID);
                        IDForLocationByYear.Add(FiscalSearchYear, App.CurrentDestination.DestinationID);
                        PopulateMonthTab();
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new DestinationRefinementPage(FiscalSearchYear, perDiemData, "Select Primary Destination", tab: "month"));
                    }
                }
            }
            // Hides the forward arrow when the month after the new one lies past
            // LatestLocalFiscalYear. With latest Y, reaching month 9 of Y hides it, because month
            // 10 of Y is FY Y+1.
            IncreaseMonth.IsVisible = IncreaseMonth.IsVisible & short.Parse(CalendarDateToFiscalYear(SearchDate.AddMonths(1))) <= short.Parse(App.LatestLocalFiscalYear);
            DecreaseMonth.IsVisible = true;
        }

        /// <summary>
        /// Steps the fiscal-year tab back one year and finds that year's destination. It tries the
        /// cached ID first, then the current destination's own ID when it has one, and only
        /// otherwise a city, state and county search that must give exactly one match. Unlike the
        /// month arrows, there is no per diem ZIP or placemark fallback. Afterwards it builds a
        /// fresh carrier for the fiscal PDF and email buttons.
        /// </summary>
        private async void DecreaseFiscalYear_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("DecreaseFiscalYear_Tapped");

            // SearchYear keeps its month, so AddYears moves the fiscal year by exactly one: month
            // 11 of Y (FY Y+1) becomes month 11 of Y-1 (FY Y).
            SearchYear = SearchYear.AddYears(-1);
            FiscalSearchYear = CalendarDateToFiscalYear(SearchYear);
            int YearNum = Convert.ToInt32(FiscalSearchYear);
            // The fiscal year before the one shown, handed to the carrier as PreviousYearpdf.
            int PreviousYear = YearNum-1;
           
            FiscalYearLabel.Text = "FY " + FiscalSearchYear;

            if (App.CurrentDestination != null)
            {
                if (IDForLocationByYear.TryGetValue(FiscalSearchYear, out string id))
                {
                    App.FiscalCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, id);
                    PopulateFiscalYearTab(FiscalSearchYear);
                }
                else
                {
                    
                    if (App.CurrentDestination.DestinationID != null)
                    { 
                        // A destination that already has an ID is looked up under that same ID in
                        // the other year's data, with no new search.
                        App.FiscalCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, App.CurrentDestination.DestinationID);
                        PopulateFiscalYearTab(FiscalSearchYear);
                    }
                    else
                    {
                        // Search City State
                        List<USPS> USPS_DATA = App.PerDiemRepo.GetZIPsByCityStateCounty(FiscalSearchYear, new CityStateCounty
                        {
                            City = App.SearchLocation.City,
                            State = App.SearchLocation.State,
                            County = App.SearchLocation.County
                        });
                        List<PerDiemDestinationZip> perDiemData = App.PerDiemRepo.GetDestinationIDsByZIPs(FiscalSearchYear, USPS_DATA);
                        // Only an exact single match is taken here. None or several open the
                        // refinement page with tab "fiscal".
                        if (perDiemData.Count == 1)
                        {
                            App.FiscalCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, perDiemData[0].DestinationID);
                            IDForLocationByYear.Add(FiscalSearchYear, App.CurrentDestination.DestinationID);
                            PopulateFiscalYearTab(FiscalSearchYear);
                        }
                        else
                        {
                            await Navigation.PushModalAsync(new DestinationRefinementPage(FiscalSearchYear, perDiemData, "Select Primary Destination", tab: "fiscal"));
                        }
                    }
                }

            }

            // This carrier replaces any carrier PopulateFiscalYearTab set on the same two buttons,
            // so the PDF and email take their fiscal year from SearchYear. Because the modal push
            // above returns as soon as the page shows, this carrier is built from whatever
            // App.FiscalCurrentDestination holds at that moment.
            UseLocationPage UseLocation = new UseLocationPage();
            UseLocation.FiscalCurrentDestinationPDF = App.FiscalCurrentDestination;
            FiscalSearchYear = CalendarDateToFiscalYear(SearchYear);


            // With no destination set, the lookups below give null and the breakdown stays empty.
            MonthLodgingMeals lodgingMeals = App.PerDiemRepo.GetLodgingMealsByMonth(FiscalSearchYear, App.MonthCurrentDestination?.DestinationID, shortMonth[SearchDate.Month]);
            MIEBreakdown MIEBreakdown = App.PerDiemRepo.GetMIEBreakdown(FiscalSearchYear, lodgingMeals?.Meals);

            UseLocation.breakdownpdf = MIEBreakdown;
            UseLocation.FiscalSearchYearpdf = FiscalSearchYear;
            UseLocation.locationpdf = App.SearchLocation.City + ", " + App.SearchLocation.State;
            UseLocation.monthlabelpdf = FiscalYearLabel.Text;
            UseLocation.PreviousYearpdf = PreviousYear.ToString();

            monthlyFYPDF.BindingContext = UseLocation;
            FYEmail2.BindingContext = UseLocation;
            // Same rule as the month arrows, one year at a time: the arrow hides when the fiscal
            // year before the new one is older than EarliestLocalFiscalYear.
            DecreaseFiscalYear.IsVisible = DecreaseFiscalYear.IsVisible & short.Parse(CalendarDateToFiscalYear(SearchYear.AddYears(-1))) >= short.Parse(App.EarliestLocalFiscalYear);
            IncreaseFiscalYear.IsVisible = true;
        }

        /// <summary>
        /// Mirror of DecreaseFiscalYear_Clicked, one year forward, with the same lookup order and
        /// carrier rebuild.
        /// </summary>
        private async void IncreaseFiscalYear_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("IncreaseFiscalYear_Tapped");
            SearchYear = SearchYear.AddYears(1);
            FiscalSearchYear = CalendarDateToFiscalYear(SearchYear);
            int YearNum = Convert.ToInt32(FiscalSearchYear);
            int PreviousYear = YearNum - 1;

            FiscalYearLabel.Text = "FY " + FiscalSearchYear;
            if (App.CurrentDestination != null)
            {
                if (IDForLocationByYear.TryGetValue(FiscalSearchYear, out string id))
                {
                    App.FiscalCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, id);
                    PopulateFiscalYearTab(FiscalSearchYear);
                }
                else
                {
                    if (App.CurrentDestination.DestinationID != null)
                    {
                        App.FiscalCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, App.CurrentDestination.DestinationID);
                        PopulateFiscalYearTab(FiscalSearchYear);
                    }
                    else
                    {
                        // Search City State
                        List<USPS> USPS_DATA = App.PerDiemRepo.GetZIPsByCityStateCounty(FiscalSearchYear, new CityStateCounty
                        {
                            City = App.SearchLocation.City,
                            State = App.SearchLocation.State,
                            County = App.SearchLocation.County
                        });
                        List<PerDiemDestinationZip> perDiemData = App.PerDiemRepo.GetDestinationIDsByZIPs(FiscalSearchYear, USPS_DATA);
                        if (perDiemData.Count == 1)
                        {
                            App.FiscalCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, perDiemData[0].DestinationID);
                            IDForLocationByYear.Add(FiscalSearchYear, App.CurrentDestination.DestinationID);
                            PopulateFiscalYearTab(FiscalSearchYear);
                        }
                        else
                        {
                            await Navigation.PushModalAsync(new DestinationRefinementPage(FiscalSearchYear, perDiemData, "Select Primary Destination", tab: "fiscal"));
                        }
                    }
                }
            }

            UseLocationPage UseLocation = new UseLocationPage();
            UseLocation.FiscalCurrentDestinationPDF = App.FiscalCurrentDestination;
            FiscalSearchYear = CalendarDateToFiscalYear(SearchYear);


            MonthLodgingMeals lodgingMeals = App.PerDiemRepo.GetLodgingMealsByMonth(FiscalSearchYear, App.MonthCurrentDestination?.DestinationID, shortMonth[SearchDate.Month]);
            MIEBreakdown MIEBreakdown = App.PerDiemRepo.GetMIEBreakdown(FiscalSearchYear, lodgingMeals?.Meals);

            UseLocation.breakdownpdf = MIEBreakdown;
            UseLocation.FiscalSearchYearpdf = FiscalSearchYear;
            UseLocation.locationpdf = App.SearchLocation.City + ", " + App.SearchLocation.State;
            UseLocation.monthlabelpdf = FiscalYearLabel.Text;
            UseLocation.PreviousYearpdf = PreviousYear.ToString();

            monthlyFYPDF.BindingContext = UseLocation;
            FYEmail2.BindingContext = UseLocation;
            // The forward arrow hides when the next fiscal year would lie past
            // LatestLocalFiscalYear. A step forward always leaves the back arrow visible.
            IncreaseFiscalYear.IsVisible = IncreaseFiscalYear.IsVisible & short.Parse(CalendarDateToFiscalYear(SearchYear.AddYears(1))) <= short.Parse(App.LatestLocalFiscalYear);
            DecreaseFiscalYear.IsVisible = true;
        }

        

        /// <summary>
        /// OpenMealBreakdown works out from layout visibility which tab's breakdown to toggle, so
        /// this handler needs no tab argument.
        /// </summary>
        private async void MealBreakdown_Clicked(object sender, EventArgs e)
        {
            OpenMealBreakdown(); 
        }

        /// <summary>
        /// Toggles the meal breakdown of whichever tab layout is visible, checking month, then
        /// range, then fiscal. Opening shows the section, sets the pointer glyph and scrolls the
        /// section's expander to the top. Closing hides the section and sets the other glyph.
        /// </summary>
        private async void OpenMealBreakdown()
        {
            // Visibility is read once at the top. After the first if opens a section, the second
            // if still sees the old false value and does not close it again.
            bool MonthlyBreakdownOpen = BreakdownLayout.IsVisible;
            bool FYBreakDownOpen = BreakdownLayoutFY.IsVisible;
            bool DateBreakDownOpen = DateLayoutBreakdown.IsVisible;
            bool isMonthlyOpen = MonthlyLayout.IsVisible;
            bool isDateOpen = DateRangeLayout.IsVisible;
            bool isFYOpen = FiscalYearLayout.IsVisible;
           
            String expand = "\uF106";
            String expanded = "\uF107";


            if (isMonthlyOpen)
            {
                if (MonthlyBreakdownOpen == false)
                {
                    BreakdownLayout.IsVisible = true;
                    mealsPointer.Text = expand;
                    // Awaiting the short delay returns control to the UI loop before ScrollToAsync
                    // is asked to scroll to the section just made visible.
                    await System.Threading.Tasks.Task.Delay(3);
                    await LocationPageScroll.ScrollToAsync(BreakDownLayoutExpander, ScrollToPosition.Start, true);
                }

                if (MonthlyBreakdownOpen == true)
                {
                    BreakdownLayout.IsVisible = false;
                    mealsPointer.Text = expanded;

                }
            }

            else if (isDateOpen)
            {
                if (DateBreakDownOpen == false)
                {
                    DateLayoutBreakdown.IsVisible = true;
                    mealsPointerRange.Text = expand;
                    await System.Threading.Tasks.Task.Delay(3);
                    await LocationPageScroll.ScrollToAsync(DateLayoutExpander, ScrollToPosition.Start, true);
                }
                if (DateBreakDownOpen == true)
                {
                    DateLayoutBreakdown.IsVisible = false;
                    mealsPointerRange.Text = expanded;
                }
            }
            else if (isFYOpen)
            {
                
                if (FYBreakDownOpen == false)
                {
                    BreakdownLayoutFY.IsVisible = true;
                    mealsPointerFy.Text = expand;
                    await System.Threading.Tasks.Task.Delay(3);
                    await LocationPageScroll.ScrollToAsync(FYLayoutExpander, ScrollToPosition.Start, true);
                }
                if (FYBreakDownOpen == true)
                {
                    BreakdownLayoutFY.IsVisible = false;

                    mealsPointerFy.Text = expanded;
                    
                }
            }
        }

        #endregion DateChanges
        #region UX Methods

        /// <summary>
        /// Active tab style: white button, black text and its layout shown. The Deactivate methods
        /// set the blue button with white text and hide the layout.
        /// </summary>
        private void ActivateMonthlyTab()
        {
            MonthlyButton.BackgroundColor = System.Drawing.Color.White;
            MonthlyButton.TextColor = System.Drawing.Color.Black;
            MonthlyLayout.IsVisible = true;

           
        }

        private void DeactivateMonthlyTab()
        {
            MonthlyButton.BackgroundColor = Color.FromRgb(24, 102, 153);
            MonthlyButton.TextColor = System.Drawing.Color.White;
            MonthlyLayout.IsVisible = false; 
        }

        private void ActivateDateRangeTab()
        {
            RangeButton.BackgroundColor = System.Drawing.Color.White;
            RangeButton.TextColor = System.Drawing.Color.Black;
            DateRangeLayout.IsVisible = true;

            // These subscriptions last only while the range tab is active. DeactivateDateRangeTab
            // removes both, so range messages that arrive while another tab is shown are not
            // handled.
            MessagingCenter.Subscribe<ContentPage, DateRange>(this, "DateRangeSet", async (sender, arg) =>
            {
                // Accumulate into memory the IDs by year

                await ValidateDateRangeDestinations(arg);
            });

            // When no choice is needed, ValidateDateRangeDestinations sends PopulateRangeTab back
            // to this subscription. PopulateDateRangeTab then removes the subscription again.
            MessagingCenter.Subscribe<ContentPage, DateRangeTabParams>(this, "PopulateRangeTab",
                (sender, arg) =>
                {
                    PopulateDateRangeTab(arg);
                });
        }

        

        private void DeactivateDateRangeTab()
        {
            RangeButton.BackgroundColor = Color.FromRgb(24, 102, 153);
            RangeButton.TextColor = System.Drawing.Color.White;
            DateRangeLayout.IsVisible = false;
            MessagingCenter.Unsubscribe<ContentPage, DateRange>(this, "DateRangeSet");
            MessagingCenter.Unsubscribe<ContentPage, DateRangeTabParams>(this, "PopulateRangeTab");
        }

        private void ActivateFiscalYearTab()
        {
            FiscalButton.BackgroundColor = System.Drawing.Color.White;
            FiscalButton.TextColor = System.Drawing.Color.Black;
            FiscalYearLayout.IsVisible = true;
        }

        private void DeactivateFiscalYearTab()
        {
            FiscalButton.BackgroundColor = Color.FromRgb(24, 102, 153);
            FiscalButton.TextColor = System.Drawing.Color.White;
            FiscalYearLayout.IsVisible = false;
        }

        #endregion UX Methods
        #region On Activation Summary

        /// <summary>
        /// Fills the month tab for SearchDate from App.MonthCurrentDestination, or
        /// App.CurrentDestination when that is unset, and builds the carrier for monthlyPDF and
        /// monthlyEmail2. Amounts come from GetLodgingMealsByMonth for SearchDate's fiscal year and
        /// month abbreviation. The breakdown comes from GetMIEBreakdown for the same year and meal
        /// rate.
        /// </summary>
        private void PopulateMonthTab()
        {
            DestinationCityState.Text = App.SearchLocation.City + ", " + App.SearchLocation.State;

            // "Standard Rate" is a city value that is shown without a state.
            if (App.SearchLocation.City == "Standard Rate")
            {
                DestinationCityState.Text = App.SearchLocation.City;
            }

            // The fallback applies only when the month slot is empty, so a destination set by the
            // month arrows is kept.
            if (App.MonthCurrentDestination == null)
                App.MonthCurrentDestination = App.CurrentDestination;
            if (App.MonthCurrentDestination != null)
            {
                MonthLodgingMeals lodgingMeals = App.PerDiemRepo.GetLodgingMealsByMonth(CalendarDateToFiscalYear(SearchDate), App.MonthCurrentDestination.DestinationID, shortMonth[SearchDate.Month]);
                MonthLodgingAmountLabel.Text = "$" + lodgingMeals.Lodging;
                MonthFullDayLabel.Text = "$" + lodgingMeals.Meals;
                // First and last travel days get 75% of the meal rate, so a meal rate of "59"
                // gives 44.25. The double goes through text to decimal and is then formatted with
                // {0:n}, giving "$44.25" with the culture's group and decimal separators.
                decimal Partial = Convert.ToDecimal((short.Parse(lodgingMeals.Meals) * 0.75).ToString());
                MonthFirstLastDayLabel.Text = "$" + string.Format("{0:n}", Partial);


                MIEBreakdown breakdown = App.PerDiemRepo.GetMIEBreakdown(CalendarDateToFiscalYear(SearchDate), lodgingMeals.Meals);

                #region Meal Breakdown Set

                BreakdownBreakfastLabel.Text = "$" + breakdown.Breakfast;
                BreakdownLunchLabel.Text = "$" + breakdown.Lunch;
                BreakdownDinnerLabel.Text = "$" + breakdown.Dinner;
                BreakdownIncedentalsLabel.Text = "$" + breakdown.Incidental;
                BreakdownMIELabel.Text = "$" + breakdown.Total;
                decimal FirstLast = Convert.ToDecimal(breakdown.FirstLastDay.ToString());
                BreakdownFirstLastDayLabel.Text = "$" + string.Format("{0:n}", FirstLast);

                // A new page instance serves only as a value carrier. Its constructor runs as
                // usual, and only the fields set here differ from their defaults.
                UseLocationPage UseLocation = new UseLocationPage();
                UseLocation.LodgingMealspdf = lodgingMeals;
                UseLocation.breakdownpdf = breakdown;
                UseLocation.locationpdf = App.SearchLocation.City + ", " + App.SearchLocation.State;
                UseLocation.monthlabelpdf = MonthLabel.Text;

                monthlyPDF.BindingContext = UseLocation;
                monthlyEmail2.BindingContext = UseLocation;

                #endregion Meal Breakdown Set


            }
            else
            {
                DestinationCityState.Text = "No current location - please search";
            }
        }

        /// <summary>
        /// Makes sure a destination ID is known for the fiscal years of the trip's start and end.
        /// Years already cached are kept. For other years the city, state and county search runs,
        /// and the year is recorded when it has one match or the current destination already has an
        /// ID. If any year stays unresolved, RangeDestinationRefinementPage opens with every year's
        /// candidate list. Otherwise PopulateRangeTab is sent with the dates and the cache.
        /// </summary>
        private async Task ValidateDateRangeDestinations(DateRange tripDates)
        {
            string FY;
            bool multiple = false;
            Dictionary<string, List<PerDiemDestinationZip>> fyIDsAllInDateRange = new Dictionary<string, List<PerDiemDestinationZip>>();
            List<DateTime> searchDates = new List<DateTime>();
            // Only the two ends are checked. In PopulateDateRangeTab, a day whose fiscal year is
            // not in the cache uses the start year's ID.
            searchDates.Add(tripDates.start);
            searchDates.Add(tripDates.end);
            foreach (DateTime date in searchDates)
            {
                FY = CalendarDateToFiscalYear(date);

                if (!IDForLocationByYear.TryGetValue(FY, out string ID))
                {
                    List<USPS> USPS_DATA = App.PerDiemRepo.GetZIPsByCityStateCounty(FY, new CityStateCounty
                    {
                        City = App.SearchLocation.City,
                        State = App.SearchLocation.State,
                        County = App.SearchLocation.County
                    });
                    List<PerDiemDestinationZip> perDiemData = App.PerDiemRepo.GetDestinationIDsByZIPs(FY, USPS_DATA);

                    // fyIDsAllInDateRange keeps the first list for each year. When start and end
                    // share a year, the second pass finds the year already present.
                    if (!fyIDsAllInDateRange.TryGetValue(FY, out List<PerDiemDestinationZip> ids))
                    {
                        fyIDsAllInDateRange.Add(FY, perDiemData);
                    }

                    // Is this a specific perdiem destination with one zip code so it doesn't require disambiguation.
                    if (perDiemData.Count == 1)
                    {
                        // Add meets no duplicate here: this year just missed TryGetValue, and a
                        // year added on the first pass is found cached on the second. Both
                        // recording branches store App.CurrentDestination's ID.
                        IDForLocationByYear.Add(FY, App.CurrentDestination.DestinationID);
                    }
                    else if (App.CurrentDestination.DestinationID != null)
                    {
                        IDForLocationByYear.Add(FY, App.CurrentDestination.DestinationID);
                    }
                    else
                    {
                        multiple = true;
                    }
                }
                else
                {
                    if (!fyIDsAllInDateRange.TryGetValue(FY, out List<PerDiemDestinationZip> ids))
                    {
                        // A cached year contributes a one-item list with its known ID, so the
                        // refinement page sees every year of the range, resolved or not.
                        fyIDsAllInDateRange.Add(FY, new List<PerDiemDestinationZip>
                        { new PerDiemDestinationZip { DestinationID = IDForLocationByYear[FY] }
                    });
                    }
                }

            }

            if (multiple)
            {
                {
                    // The || stops before Last() on an empty stack, where Last() would throw. When
                    // a RangeDestinationRefinementPage is already on top, no second one is pushed.
                    if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(RangeDestinationRefinementPage))
                    {
                        await Navigation.PushAsync(new RangeDestinationRefinementPage(tripDates, fyIDsAllInDateRange), true);
                    }
                }
            }
            else
            {
                // IDsByYear is the static cache itself, not a copy, so PopulateDateRangeTab reads
                // the same dictionary that later lookups update.
                DateRangeTabParams param = new DateRangeTabParams { Dates = tripDates, IDsByYear = IDForLocationByYear };
                MessagingCenter.Send<ContentPage, DateRangeTabParams>(this, "PopulateRangeTab", param);
            }


        }

        /// <summary>
        /// Builds the range tab in code from one GetLodgingMealsByMonth call per trip day. Every
        /// day except the last counts as a lodging night. The first and last days get 75% of the
        /// meal rate and the days between get the full rate. Totals go into a new DateRangeGrid and
        /// per-fiscal-year meal breakdowns into a new DateBreakdownGrid, each replacing the
        /// previous one, and all values go into a carrier for the range PDF and email buttons.
        /// </summary>
        private void PopulateDateRangeTab(DateRangeTabParams argument)
        {
            // Unsubscribing first means one activation of the range tab handles one
            // PopulateRangeTab message.
            MessagingCenter.Unsubscribe<ContentPage, DateRangeTabParams>(this, "PopulateRangeTab");
            Dictionary<string, int> lodgingByMonth = new Dictionary<string, int>();
            Dictionary<string, short> nightsByMonth = new Dictionary<string, short>();
            Dictionary<string, int> lodgingTotalByMonth = new Dictionary<string, int>();
            Dictionary<string, short> mieByMonth = new Dictionary<string, short>();
            float firstDay = 0;
            float lastDay = 0;
            int maxLodgingTotal = 0;
            float MIETotal = 0;
            float maxTripAllowance = 0;
            Dictionary<string, short> mieCount = new Dictionary<string, short>();

            string IDToUse;
            DateRange tripDates = argument.Dates;
            DateRangeLabel.Text = tripDates.start.ToString("MMMM dd, yyyy") + " - " + tripDates.end.ToString("MMMM dd, yyyy");

            for (DateTime day = tripDates.start; day <= tripDates.end; day = day.AddDays(1))
            {
                string id = "";
                // A day whose fiscal year has no cached ID uses the start day's year. That indexer
                // lookup throws KeyNotFoundException if the start year is missing as well.
                if (argument.IDsByYear.TryGetValue(CalendarDateToFiscalYear(day), out IDToUse))
                {
                    id = IDToUse;
                }
                else
                {
                    id = argument.IDsByYear[CalendarDateToFiscalYear(tripDates.start)];
                }
                MonthLodgingMeals meals = App.PerDiemRepo.GetLodgingMealsByMonth(CalendarDateToFiscalYear(day), id, shortMonth[day.Month]);

                // Key such as the short month name, a space and the year. The same month in two
                // different years stays apart.
                string currentMonth = shortMonth[day.Month] + " " + day.Year;
                // Worked example: a trip from day 30 of month 3 to day 2 of month 4, with meals
                // 64, lodging 150 in month 3 and 160 in month 4. Days 30, 31 and 1 are nights and
                // day 2 is the last day. M&IE is 48 + 64 + 64 + 48 = 224, and lodging is 150 + 150
                // + 160 = 460.
                if (day != tripDates.end)
                {
                    int currentMeal = int.Parse(meals.Meals);
                    if (day == tripDates.start)
                    {
                        firstDay = currentMeal * (.75f);
                        MIETotal = firstDay;
                    }
                    else
                    {
                        MIETotal = MIETotal + currentMeal;
                        if (mieCount.TryGetValue(meals.Meals, out short item))
                        {
                            mieCount[meals.Meals]++;
                        }
                        else
                        {
                            mieCount[meals.Meals] = 1;
                        }
                    }

                    int lodging = int.Parse(meals.Lodging);
                    maxLodgingTotal += lodging;
                    // Only the first day seen in each month sets that month's daily lodging and
                    // meal rates for the tables. The totals add up every night.
                    if (!lodgingByMonth.TryGetValue(currentMonth, out int i))
                    {
                        lodgingByMonth[currentMonth] = lodging;
                    }
                    if (!mieByMonth.TryGetValue(currentMonth, out short s))
                    {
                        mieByMonth[currentMonth] = (short)currentMeal;
                    }
                    
                    // Counts nights per month: 2 for month 3 and 1 for month 4 in the example
                    // above.
                    if (nightsByMonth.TryGetValue(currentMonth, out short ii))
                    {
                        nightsByMonth[currentMonth]++;
                    }
                    else
                    {
                        nightsByMonth[currentMonth] = 1;
                    }
                    
                    if (lodgingTotalByMonth.TryGetValue(currentMonth, out int x))
                    {
                        lodgingTotalByMonth[currentMonth] = x + lodging;
                    }
                    else
                    {
                        lodgingTotalByMonth[currentMonth] = lodging;
                    }
                }
                else if (day == tripDates.end)
                {
                    lastDay = (int.Parse(meals.Meals) * 0.75f);
                    MIETotal += lastDay;
                }


            }


            // Lodging for all nights plus all M&IE: 460 + 224 = 684 in the example.
            maxTripAllowance = maxLodgingTotal + MIETotal;
            // remove the old grid if it existse
            DateRangeLayout.Children.Remove(DateRangeGrid);
            // create a new grid with the first day mie + last day mie + sum for lodging in all destinations

            DateRangeGrid = new Grid
            {
                BackgroundColor = System.Drawing.Color.White,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(20, 0, 20, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // Four columns: label, daily rate, count and total. The first sizes to its content and
            // the other three share the rest evenly.
            DateRangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            DateRangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            DateRangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            DateRangeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            int DateRangeGrid_RowIndx = 0;
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label Month = new Label
            {
                Text = "Month",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 12,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            
            Label Rate = new Label
            {
                Text = "Daily Rate",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 12,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End

            };
            Label Nights = new Label
            {
                Text = "# of\nNights",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 12,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            Label Lodging = new Label
            {
                Text = "Total",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 12,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            DateRangeGrid.Children.Add(Month, 0, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Rate, 1, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Nights, 2, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Lodging, 3, DateRangeGrid_RowIndx);
            DateRangeGrid_RowIndx++;
            // A one-unit row that holds the divider spanning all four columns.
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            BoxView divider = new BoxView
            {
                BackgroundColor = System.Drawing.Color.FromArgb(0, 109, 182),
                HeightRequest = 1
            };
            // The span form takes left, right, top and bottom edges, so right edge 4 covers
            // columns 0 to 3 of one row.
            DateRangeGrid.Children.Add(divider, 0, 4, DateRangeGrid_RowIndx, DateRangeGrid_RowIndx + 1);
            // create a new grid for the values

            foreach (var keyVal in lodgingByMonth)
            {
                DateRangeGrid_RowIndx++;
                // Only the month abbreviation, the text before the space, is shown in the first
                // column.
                string[] monthString = keyVal.Key.Split(new string[] { " " }, StringSplitOptions.None);


                DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                Label month = new Label
                {
                    Text = monthString[0],
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 14,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
                };
                // In this loop, days holds the month's daily lodging rate, and further down the
                // month's lodging total.
                int days = keyVal.Value;
                decimal perDay = Convert.ToDecimal(days.ToString());
                Label rate = new Label
                {
                    Text = "$" + string.Format("{0:n}", perDay),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 14,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
                };

                Label nightsDay = new Label
                {
                    Text = nightsByMonth[keyVal.Key].ToString(),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 14,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
                };
                days = lodgingTotalByMonth[keyVal.Key];
                decimal total = Convert.ToDecimal(days.ToString());
                Label lodging = new Label
                {
                    Text = "$" + string.Format("{0:n}", total),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 14,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                DateRangeGrid.Children.Add(month, 0, DateRangeGrid_RowIndx);
                DateRangeGrid.Children.Add(rate, 1, DateRangeGrid_RowIndx);
                DateRangeGrid.Children.Add(nightsDay, 2, DateRangeGrid_RowIndx);
                DateRangeGrid.Children.Add(lodging, 3, DateRangeGrid_RowIndx);

            }

            DateRangeGrid_RowIndx++;
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Label maxLodgingLabel = new Label
            {
                Text = "Max Lodging Total:",
                Margin = new Thickness(0, 15, 0, 0),
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 15,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            decimal maxLodg = Convert.ToDecimal(maxLodgingTotal.ToString());
            Label maxLodgingValue = new Label
            {
                Text = "$" + string.Format("{0:n}", maxLodg),
                TextColor = System.Drawing.Color.Black,
                LineBreakMode = LineBreakMode.NoWrap,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 15,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            // The label spans columns 1 and 2, so the value sits under the Total column.
            DateRangeGrid.Children.Add(maxLodgingLabel, 1, 3, DateRangeGrid_RowIndx, DateRangeGrid_RowIndx + 1);
            DateRangeGrid.Children.Add(maxLodgingValue, 3, DateRangeGrid_RowIndx);
            DateRangeGrid_RowIndx++;
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            Label mealsIncidentalLabel = new Label
            {
                Text = "— MEALS & INCIDENTAL EXPENSES —",
                Margin = new Thickness(0, 20, 0, 7),
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 14,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center
            };

            DateRangeGrid.Children.Add(mealsIncidentalLabel, 0, 4, DateRangeGrid_RowIndx, DateRangeGrid_RowIndx + 1);
            DateRangeGrid_RowIndx++;
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });




            Month = new Label
            {
                Text = "Day, Month",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 12,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };

            Rate = new Label
            {
                Text = "Daily Rate",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 12,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End

            };
            Nights = new Label
            {
                Text = "# of\nDays",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 12,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            Lodging = new Label
            {
                Text = "Total",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 12,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            DateRangeGrid.Children.Add(Month, 0, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Rate, 1, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Nights, 2, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Lodging, 3, DateRangeGrid_RowIndx);
            DateRangeGrid_RowIndx++;
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            divider = new BoxView
            {
                BackgroundColor = System.Drawing.Color.FromArgb(0, 109, 182),
                HeightRequest = 1
            };
            DateRangeGrid.Children.Add(divider, 0, 4, DateRangeGrid_RowIndx, DateRangeGrid_RowIndx + 1);
            DateRangeGrid_RowIndx++;

            // The first-day row shows the 75% amount as both rate and total, with a count of 1.
            Label fiDay = new Label
            {
                Text = "First Day, " + shortMonth[tripDates.start.Month],
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 14,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start

            };
            decimal firstDayCost = Convert.ToDecimal(firstDay.ToString());
            Rate = new Label
            {
                Text = "$" + string.Format("{0:n}", firstDayCost),
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 14,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            Nights = new Label
            {
                Text = "1",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 14,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            Lodging = new Label
            {
                Text = "$" + string.Format("{0:n}", firstDayCost),
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 14,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            DateRangeGrid.Children.Add(fiDay, 0, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Rate, 1, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Nights, 2, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Lodging, 3, DateRangeGrid_RowIndx);

            // Adds one full-day row per month that has nights. The start month's night count drops
            // by one because its first night falls on the partial first day. The end day is never
            // a night, so other months need no change. In the example, month 3 has 2 nights and 1
            // full day, and month 4 has 1 night and 1 full day.
            foreach (var meal in mieByMonth)
            {
                string key = meal.Key;
                short mealRate = meal.Value;

                // The first entry of mieByMonth is taken as the start month. nightsByMonth is
                // changed in place after its lodging rows were drawn, and the carrier later
                // receives this changed dictionary.
                var firstMonth = mieByMonth.First();

                if (firstMonth.Key == key)
                {
                    nightsByMonth[key]--;
                }

                // The month's full-day M&IE: rate times full days, 64 × 1 for each month in the
                // example.
                int dayTotal = mealRate * nightsByMonth[key];

                DateRangeGrid_RowIndx++;

                DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });


                // Removing the last four characters (the year) leaves the abbreviation and its
                // trailing space.
                Label fullDayMonth = new Label
                {
                    Text = "Full Day, " + key.Substring(0, key.Length - 4),
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 14,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
                };
                decimal fullDayMieRate = Convert.ToDecimal(mealRate.ToString());
                Rate = new Label
                {
                    Text = "$" + string.Format("{0:n}", fullDayMieRate),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 14,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                Nights = new Label
                {
                    Text = nightsByMonth[key].ToString(),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 14,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap
                };

                decimal dayTotalDecimal = Convert.ToDecimal(dayTotal.ToString());
                Lodging = new Label
                {
                    Text = "$" + string.Format("{0:n}", dayTotalDecimal),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 14,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                DateRangeGrid.Children.Add(fullDayMonth, 0, DateRangeGrid_RowIndx);
                DateRangeGrid.Children.Add(Rate, 1, DateRangeGrid_RowIndx);
                DateRangeGrid.Children.Add(Nights, 2, DateRangeGrid_RowIndx);
                DateRangeGrid.Children.Add(Lodging, 3, DateRangeGrid_RowIndx);

            }
            DateRangeGrid_RowIndx++;
            decimal Partial = Convert.ToDecimal(lastDay.ToString());
            Label lastDayLabel = new Label
            {
                Text = "Last Day, " + shortMonth[tripDates.end.Month],
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 14,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
            };
            decimal lastDayCost = Convert.ToDecimal(Partial.ToString());
            Rate = new Label
            {
                Text = "$" + string.Format("{0:n}", lastDayCost),
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 14,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            Nights = new Label
            {
                Text = "1",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 13,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            Lodging = new Label
            {
                Text = "$" + string.Format("{0:n}", lastDayCost),
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 14,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                LineBreakMode = LineBreakMode.NoWrap
            };
            DateRangeGrid.Children.Add(lastDayLabel, 0, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Rate, 1, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Nights, 2, DateRangeGrid_RowIndx);
            DateRangeGrid.Children.Add(Lodging, 3, DateRangeGrid_RowIndx);
            DateRangeGrid_RowIndx++;


            Label mieTotalLabel = new Label
            {
                Text = "M&IE Total:",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 15,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            decimal Mie = Convert.ToDecimal(MIETotal.ToString());
            Label mieTotalValue = new Label
            {
                Text = "$" + string.Format("{0:n}", Mie),
                TextColor = System.Drawing.Color.Black,
                LineBreakMode = LineBreakMode.NoWrap,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 15,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            DateRangeGrid.Children.Add(mieTotalLabel, 1, 3, DateRangeGrid_RowIndx, DateRangeGrid_RowIndx + 1);
            DateRangeGrid.Children.Add(mieTotalValue, 3, DateRangeGrid_RowIndx);
            DateRangeGrid_RowIndx++;
            Label maxAmountLabel = new Label
            {
                Text = "Max Trip Allowance:",
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 18,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            decimal maxTripAndance = Convert.ToDecimal(maxTripAllowance.ToString());
            Label tripTotal = new Label
            {
                Text = "$" + string.Format("{0:n}", maxTripAndance),
                TextColor = System.Drawing.Color.Black,
                LineBreakMode = LineBreakMode.NoWrap,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 18,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            // The allowance label spans columns 0 to 2 and the value columns 2 to 3, so the two
            // share column 2.
            DateRangeGrid.Children.Add(maxAmountLabel, 0, 3, DateRangeGrid_RowIndx, DateRangeGrid_RowIndx + 1);
            DateRangeGrid.Children.Add(tripTotal, 2, 4, DateRangeGrid_RowIndx, DateRangeGrid_RowIndx + 1);
            DateRangeGrid_RowIndx++;
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            


            // Walks month by month from the start month to the end month and lists the fiscal
            // years touched, recording the calendar year reached after each step. A month of 10 or
            // later first jumps ahead to month 1, so the year reached is that month's fiscal year.
            // Example, month 9 of Y to month 10 of Y: month 9 steps to month 10 and Y is added.
            // Month 10 then jumps to month 2 of Y+1, Y+1 is added and the walk stops, giving Y and
            // Y+1.
            DateTime startSearch = tripDates.start;
            DateTime endSearch = tripDates.end;
            // Holds the year last reached; starting at 0 makes the first step always add its year.
            int fiscalYears = 0;
            List<int> number_of_years = new List<int>();
            // WHILE the current iterator is less than the final date.
            while (startSearch.Year < endSearch.Year || (startSearch.Year == endSearch.Year && startSearch.Month <= endSearch.Month))
            {
                // IF the month is greater than or equal to October
                if (startSearch.Month >= 10)
                {
                    // Advance three months (ending in January)
                    startSearch = startSearch.AddMonths(3);
                }
                // Always advance a month to account for the January month advance jump
                startSearch = startSearch.AddMonths(1);

                // IF the year changed, add it to the list
                if (startSearch.Year != fiscalYears)
                {
                    number_of_years.Add(startSearch.Year);
                }
                fiscalYears = startSearch.Year;


            }

            List<MIEBreakdown> MieBreakdownAll = new List<MIEBreakdown>();
            
           
            foreach (int FY in number_of_years)
            {
                // Each year's breakdown uses App.MonthCurrentDestination's ID and SearchDate's
                // month with that fiscal year. The list index matches number_of_years.
                MonthLodgingMeals lodgingMeals = App.PerDiemRepo.GetLodgingMealsByMonth(FY.ToString(), App.MonthCurrentDestination.DestinationID, shortMonth[SearchDate.Month]);
                MIEBreakdown MIEBreakdown = App.PerDiemRepo.GetMIEBreakdown(FY.ToString(), lodgingMeals.Meals);

                MieBreakdownAll.Add(MIEBreakdown);
            }


            // The previous breakdown grid is removed before the new one is built. Both new grids
            // are inserted at the end of the method.
            DateLayoutBreakdown.Children.Remove(DateBreakdownGrid);
            DateBreakdownGrid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(20, 5, 20, 0),
            };
            // Four Auto-width columns: the row names, then one column per fiscal year.
            DateBreakdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            DateBreakdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            DateBreakdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            DateBreakdownGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            int breakdownRowIndex = 0;
            DateBreakdownGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Label mieBreakdown = new Label
            {
                Text = "Meal",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 13,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
            };
            DateBreakdownGrid.Children.Add(mieBreakdown, 0, breakdownRowIndex);
            // Row names sit in column 0, and fiscal year idx goes in column idx + 1. The row loops
            // below use the same placement.
            for (int idx = 0; idx < number_of_years.Count; idx++)
            {
                Label value = new Label
                {
                    Text = "FY " + number_of_years[idx],
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 13,
                    FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                DateBreakdownGrid.Children.Add(value, idx + 1, breakdownRowIndex);
            }
            breakdownRowIndex++;
            
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Label Breakfast = new Label
            {
                Text = "Breakfast",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 13,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
            };
            DateBreakdownGrid.Children.Add(Breakfast, 0, breakdownRowIndex);
            for (int idx = 0; idx < number_of_years.Count; idx++)
            {
                decimal value2 = Convert.ToDecimal(MieBreakdownAll[idx].Breakfast.ToString());
                Label value = new Label
                {
                    Text = "$" + string.Format("{0:n}", value2),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 13,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
                };
                DateBreakdownGrid.Children.Add(value, idx + 1, breakdownRowIndex);
            }
            breakdownRowIndex++;
            
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Label Lunch = new Label
            {
                Text = "Lunch",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 13,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
            };
            DateBreakdownGrid.Children.Add(Lunch, 0, breakdownRowIndex);
            for (int idx = 0; idx < number_of_years.Count; idx++)
            {
                decimal value2 = Convert.ToDecimal(MieBreakdownAll[idx].Lunch.ToString());
                Label value = new Label
                {
                    Text = "$" + string.Format("{0:n}", value2),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 13,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
                };
                DateBreakdownGrid.Children.Add(value, idx + 1, breakdownRowIndex);
            }
            breakdownRowIndex++;
            
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Label Dinner = new Label
            {
                Text = "Dinner",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 13,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
            };
            DateBreakdownGrid.Children.Add(Dinner, 0, breakdownRowIndex);
            for (int idx = 0; idx < number_of_years.Count; idx++)
            {
                decimal value2 = Convert.ToDecimal(MieBreakdownAll[idx].Dinner.ToString());
                Label value = new Label
                {
                    Text = "$" + string.Format("{0:n}", value2),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 13,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
                };
                DateBreakdownGrid.Children.Add(value, idx + 1, breakdownRowIndex);
            }
            breakdownRowIndex++;
            
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Label Incidentals = new Label
            {
                Text = "Incidentals",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 13,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
            };
            DateBreakdownGrid.Children.Add(Incidentals, 0, breakdownRowIndex);
            for (int idx = 0; idx < number_of_years.Count; idx++)
            {
                decimal value2 = Convert.ToDecimal(MieBreakdownAll[idx].Incidental.ToString());
                Label value = new Label
                {
                    Text = "$" + string.Format("{0:n}", value2),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 13,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
                };
                DateBreakdownGrid.Children.Add(value, idx + 1, breakdownRowIndex);
            }
            breakdownRowIndex++;
           
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Label Total = new Label
            {
                Text = "M&IE Total",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 13,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
            };
            DateBreakdownGrid.Children.Add(Total, 0, breakdownRowIndex);
            for (int idx = 0; idx < number_of_years.Count; idx++)
            {
                decimal value2 = Convert.ToDecimal(MieBreakdownAll[idx].Total.ToString());
                Label value = new Label
                {
                    Text = "$" + string.Format("{0:n}", value2),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 13,
                    FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
                };
                DateBreakdownGrid.Children.Add(value, idx + 1, breakdownRowIndex);
            }
            breakdownRowIndex++;
            
            DateRangeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Label FirstLast = new Label
            {
                Text = "First and Last Day",
                TextColor = System.Drawing.Color.Black,
                BackgroundColor = System.Drawing.Color.Transparent,
                FontSize = 13,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start
            };
            DateBreakdownGrid.Children.Add(FirstLast, 0, breakdownRowIndex);
            for (int idx = 0; idx < number_of_years.Count; idx++)
            {
                decimal value2 = Convert.ToDecimal(MieBreakdownAll[idx].FirstLastDay.ToString());
                Label value = new Label
                {
                    Text = "$" + string.Format("{0:n}", value2),
                    TextColor = System.Drawing.Color.Black,
                    BackgroundColor = System.Drawing.Color.Transparent,
                    FontSize = 13,
                    FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
                };
                DateBreakdownGrid.Children.Add(value, idx + 1, breakdownRowIndex);
            }
            // Carrier for dateRangePDF and dateRangeEmail. The dictionaries and the shortMonth
            // array are handed over as references, not copies.
            UseLocationPage UseLocation = new UseLocationPage();
            UseLocation.lodgingByMonthPDF = lodgingByMonth;
            UseLocation.nightsByMonthPDF = nightsByMonth;
            UseLocation.lodgingTotalByMonthPDF = lodgingTotalByMonth;
            UseLocation.mieByMonthPDF = mieByMonth;
            UseLocation.tripDatesPDF = tripDates;
            UseLocation.shortMonth = shortMonth;
            UseLocation.firstDayPDF = firstDay;
            UseLocation.lastDayPDF = lastDay;
            UseLocation.maxLodgingTotalPDF = maxLodgingTotal;
            UseLocation.maxTripAllowancePDF = maxTripAllowance;
            UseLocation.MIETotalPDF = MIETotal;
            UseLocation.MieBreakdownAllPDF = MieBreakdownAll;
            UseLocation.number_of_yearspdf = number_of_years;
            UseLocation.locationpdf = App.SearchLocation.City + ", " + App.SearchLocation.State;

            dateRangePDF.BindingContext = UseLocation;
            dateRangeEmail.BindingContext = UseLocation;

            // Index 1 puts each new grid right after the first child of its layout, where the
            // removed grid had been.
            DateRangeLayout.Children.Insert(1,DateRangeGrid);
            DateLayoutBreakdown.Children.Insert(1,DateBreakdownGrid);
        }


        /// <summary>
        /// Fills the fiscal-year table from App.FiscalCurrentDestination. Each month from 10 to 9
        /// gets its own lodging value, and every month shows the same meal rate and 75%
        /// first/last-day amount. The breakdown is looked up with the month tab's destination and
        /// SearchDate's month. A non-null fiscalyearset chooses the year for that lookup and is
        /// also written into App.CurrentDestination.FiscalYear; without it, the year comes from
        /// SearchDate.
        /// </summary>
        private void PopulateFiscalYearTab(string fiscalyearset = null)
        {
            DestinationCityState.Text = App.SearchLocation.City + ", " + App.SearchLocation.State;

            if (App.SearchLocation.City == "Standard Rate")
            {
                DestinationCityState.Text = App.SearchLocation.City;
            }

            // The year here comes from SearchDate, the month tab's date, not from SearchYear.
            FiscalSearchYear = CalendarDateToFiscalYear(SearchDate);

            int YearNum = Convert.ToInt32(FiscalSearchYear);
            int PreviousYear = YearNum - 1;

            UseLocationPage UseLocation = new UseLocationPage();
            UseLocation.FiscalSearchYearpdf = FiscalSearchYear;
            UseLocation.locationpdf = App.SearchLocation.City + ", " + App.SearchLocation.State;
            UseLocation.monthlabelpdf = FiscalYearLabel.Text;
            UseLocation.PreviousYearpdf = PreviousYear.ToString();
            

            // Fetched for SearchDate's fiscal year, under the current destination's ID, only when
            // no handler has set it.
            if (App.FiscalCurrentDestination == null)
                App.FiscalCurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(FiscalSearchYear, App.CurrentDestination.DestinationID);

            OctLodging.Text = "$" + App.FiscalCurrentDestination.Oct;
            NovLodging.Text = "$" + App.FiscalCurrentDestination.Nov;
            DecLodging.Text = "$" + App.FiscalCurrentDestination.Dec;
            JanLodging.Text = "$" + App.FiscalCurrentDestination.Jan;
            FebLodging.Text = "$" + App.FiscalCurrentDestination.Feb;
            MarLodging.Text = "$" + App.FiscalCurrentDestination.Mar;
            AprLodging.Text = "$" + App.FiscalCurrentDestination.Apr;
            MayLodging.Text = "$" + App.FiscalCurrentDestination.May;
            JunLodging.Text = "$" + App.FiscalCurrentDestination.Jun;
            JulLodging.Text = "$" + App.FiscalCurrentDestination.Jul;
            AugLodging.Text = "$" + App.FiscalCurrentDestination.Aug;
            SepLodging.Text = "$" + App.FiscalCurrentDestination.Sep;
            // Meals is a single value for the whole record, so every month shows the same full-day
            // rate.
            OctFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            NovFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            DecFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            JanFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            FebFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            MarFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            AprFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            MayFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            JunFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            JulFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            AugFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            SepFullDay.Text = "$" + App.FiscalCurrentDestination.Meals;
            // Same 75% rule as the month tab: a meal rate of "64" gives 48.00 on every month's
            // first/last row.
            decimal Partial = Convert.ToDecimal((short.Parse(App.FiscalCurrentDestination.Meals) * 0.75).ToString());
            OctFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            NovFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            DecFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            JanFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            FebFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            MarFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            AprFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            MayFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            JunFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            JulFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            AugFirstLast.Text = "$" + string.Format("{0:n}", Partial);
            SepFirstLast.Text = "$" + string.Format("{0:n}", Partial);


            string fys = FiscalSearchYear;

            // This sets the destination on a new year, so that results can come back
            if (fiscalyearset != null)
            {
                fys = fiscalyearset;
                // Changing CurrentDestination.FiscalYear also changes the key that
                // DestinationIDChangedForLocation, CurrentLocationSet and NewLocationSelected use
                // for the cache.
                App.CurrentDestination.FiscalYear = fys;
            } 


            MonthLodgingMeals lodgingMeals = App.PerDiemRepo.GetLodgingMealsByMonth(fys, App.MonthCurrentDestination.DestinationID, shortMonth[SearchDate.Month]);
            MIEBreakdown MIEBreakdown = App.PerDiemRepo.GetMIEBreakdown(fys, lodgingMeals.Meals);

            BreakdownBreakfastLabel2.Text = "  $" + MIEBreakdown.Breakfast;
            BreakdownLunchLabel2.Text = "  $" + MIEBreakdown.Lunch;
            BreakdownDinnerLabel2.Text = "  $" + MIEBreakdown.Dinner;
            BreakdownIncedentalsLabel2.Text = "  $" + MIEBreakdown.Incidental;
            BreakdownMIELabel2.Text = "$" + MIEBreakdown.Total;
            decimal FirstLast2 = Convert.ToDecimal(MIEBreakdown.FirstLastDay.ToString());
            BreakdownFirstLastDayLabel2.Text = "$" + string.Format("{0:n}", FirstLast2);
            // The carrier receives the same destination record and breakdown that are shown on
            // screen.
            UseLocation.FiscalCurrentDestinationPDF = App.FiscalCurrentDestination;
            UseLocation.breakdownpdf = MIEBreakdown;


            monthlyFYPDF.BindingContext = UseLocation;
            FYEmail2.BindingContext = UseLocation;
        }
        #endregion On Activation Summary
        #region Location Services

        /// <summary>
        /// Resolved through DependencyService when each instance is created, carrier pages
        /// included.
        /// </summary>
        IDownloader downloader = DependencyService.Get<IDownloader>();

        /// <summary>
        /// Finds the device position at the lowest accuracy, geocodes it, and looks up the
        /// destination for the placemark's postal code in App.CurrentFiscalYear. It fills
        /// App.SearchLocation, sends CurrentLocationSet, sets App.CurrentDestination, and stores
        /// the location among the recent searches unless it is already one of the five. Failures
        /// are handled inside: unsupported features and permission problems end silently, disabled
        /// location logs an analytics event, and any other exception shows an alert.
        /// </summary>
        public async Task GetCurentLocation()
        {
            try
            {
                
                Location location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Lowest));
                
                // Geocoding runs only when a position was found and App.CheckConnection is true.
                // Otherwise Location_null is logged, including when only the connection is
                // missing.
                if (location != null & App.CheckConnection())
                {
                    IEnumerable<Placemark> placemarks = await Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude);

                    // Only the first placemark is used. An empty or null result skips everything
                    // below without a message.
                    Placemark placemark = placemarks?.FirstOrDefault();

                    if (placemark != null)
                    {


                        System.Console.WriteLine($"AdminArea:       {placemark.AdminArea}\n" +
                            $"CountryCode:     {placemark.CountryCode}\n" +
                            $"CountryName:     {placemark.CountryName}\n" +
                            $"FeatureName:     {placemark.FeatureName}\n" +
                            $"Locality:        {placemark.Locality}\n" +
                            $"PostalCode:      {placemark.PostalCode}\n" +
                            $"SubAdminArea:    {placemark.SubAdminArea}\n" +
                            $"SubLocality:     {placemark.SubLocality}\n" +
                            $"SubThoroughfare: {placemark.SubThoroughfare}\n" +
                            $"Thoroughfare:    {placemark.Thoroughfare}\n");
                        placemarkZipCode = placemark.PostalCode;
                        // If this lookup gives null for the postal code, the reads of
                        // currentLocation below throw and the general catch shows its alert.
                        PerDiemDestinationRate currentLocation = App.PerDiemRepo.GetMyLocationDetalsByZIP(App.CurrentFiscalYear, placemark.PostalCode);

                        App.SearchLocation.City = placemark.Locality;
                        App.SearchLocation.State = placemark.AdminArea;
                        // The geocoded state name is kept as given, except District of Columbia,
                        // which becomes the two-letter "DC".
                        if (placemark.AdminArea == "District of Columbia")
                            App.SearchLocation.State = "DC";
                        App.SearchLocation.County = placemark.SubAdminArea;
                        // Goes to every subscriber of CurrentLocationSet. OnAppearing subscribes
                        // this page only when there is no destination yet and the device is
                        // online.
                        MessagingCenter.Send<ContentPage, PerDiemDestinationRate>(this, "CurrentLocationSet", currentLocation);
                        // InitialLocation is filled only once, from the first position located.
                        if (string.IsNullOrEmpty(App.InitialLocation.City.ToString()))
                        {
                            App.InitialLocation.City = App.SearchLocation.City;
                            App.InitialLocation.State = App.SearchLocation.State ;
                            App.InitialLocation.County = App.SearchLocation.County;
             
                        }
                        CityStateCounty currentLocation_cityStateCounty = new CityStateCounty { City = currentLocation.City.ToUpper(), 
                            State = currentLocation.State.ToUpper(), County = currentLocation.County, 
                            DestinationID = currentLocation.DestinationID };
                        // The location button of SearchPage runs this on a page that is never
                        // shown, and the shown page has dropped its CurrentLocationSet
                        // subscription while SearchPage covers it, so the destination is set here.
                        App.CurrentDestination = currentLocation;
                        // A new SearchPage that is never shown, created only so StoreRecents can
                        // be called on it.
                        SearchPage locmessage = new SearchPage();
                        List<string> RecentsList = new List<string>();

                        RecentsList.Add(Preferences.Get("Recent1", null));
                        RecentsList.Add(Preferences.Get("Recent2", null));
                        RecentsList.Add(Preferences.Get("Recent3", null));
                        RecentsList.Add(Preferences.Get("Recent4", null));
                        RecentsList.Add(Preferences.Get("Recent5", null));
                        // The location is joined as city, state, county and destination ID with
                        // "@", city and state upper-cased. It goes to StoreRecents only when this
                        // text is not among the values stored under Recent1 to Recent5.
                        string searchResult = currentLocation_cityStateCounty.City.ToUpper().ToString() + "@" + currentLocation_cityStateCounty.State.ToUpper().ToString()
                                   + "@" + currentLocation_cityStateCounty.County.ToString() + "@" + currentLocation_cityStateCounty.DestinationID.ToString();
                        if (!RecentsList.Contains(searchResult))
                        {
                            locmessage.StoreRecents(currentLocation_cityStateCounty);

                            
                        }
                        
                    }
                }

                else
                {
                    Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("Location_null");
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException fneEx)
            {
                    Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("Location_access_disabled");
                    // Handle not enabled on device exception
            }
            catch (PermissionException pEx)
            {
                // Handle permission exception
            }
            catch (Exception ex)
            {
                
                    // Any other failure, including a null lookup result above, ends here with a
                    // generic message.
                    await DisplayAlert("Could not determine location", "We could not determine your location",
                        "OK");
                
                // Unable to get location
            }
        }

        /// <summary>
        /// Handles the DestinationIDChangedForLocation message. It records App.CurrentDestination's
        /// ID for its fiscal year when that year is not cached, then refills the tab named by the
        /// message: "fiscal" or "month", the same values this page passes as tab to
        /// DestinationRefinementPage. Any other value only updates the cache.
        /// </summary>
        private void DestinationIDChangedForLocation(string tab)
        {
            if (!IDForLocationByYear.TryGetValue(App.CurrentDestination.FiscalYear, out string ignore))
            {
                IDForLocationByYear.Add(App.CurrentDestination.FiscalYear, App.CurrentDestination.DestinationID);
            }

            if (tab == "fiscal")
            {
                App.FiscalCurrentDestination = App.CurrentDestination;
                PopulateFiscalYearTab(App.CurrentDestination.FiscalYear);
            }
            if (tab == "month")
            {
                App.MonthCurrentDestination = App.CurrentDestination;
                PopulateMonthTab();

            }
        }

        /// <summary>
        /// Makes the located destination current in all four tab slots and resets the year cache to
        /// that destination's single year, dropping IDs cached for an earlier location.
        /// </summary>
        private void CurrentLocationSet(PerDiemDestinationRate location)
        {
           
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("CurrentLocation_Set");
            App.CurrentDestination = location;
            App.MonthCurrentDestination = location;
            App.RangeCurrentDestination = location;
            App.FiscalCurrentDestination = location;
            
            DestinationCityState.Text = App.SearchLocation.City + ", " + App.SearchLocation.State;
            if (App.SearchLocation.City == "Standard Rate")
            {
                DestinationCityState.Text = App.SearchLocation.City;
            }

            
            IDForLocationByYear = new Dictionary<string, string> { { App.CurrentDestination.FiscalYear, App.CurrentDestination.DestinationID } };
        }

        /// <summary>
        /// Applies a newly chosen App.CurrentDestination to every tab slot, returns to the month
        /// tab, and resets the year cache to the new destination's year. Its subscription is made
        /// once per app run, guarded by App.NewLocationSelectedSubcribed.
        /// </summary>
        private void NewLocationSelected()
        {
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("NewLocation_Selected");
                App.MonthCurrentDestination = App.CurrentDestination;
                App.RangeCurrentDestination = App.CurrentDestination;
                App.FiscalCurrentDestination = App.CurrentDestination;
                ActivateMonthlyTab();
                DeactivateDateRangeTab();
                DeactivateFiscalYearTab();
                IDForLocationByYear = new Dictionary<string, string> { { App.CurrentDestination.FiscalYear, App.CurrentDestination.DestinationID } };

            

        }

        /// <summary>
        /// This returns null when the call fails, after showing an exception, and when the API
        /// returns no data. Callers must handle null.
        /// </summary>
        private async Task<List<LastUpdated>> LastUpdateDate()
        {
            // If the API call throws, its message is shown and null is returned. A response
            // without Data also gives null.
            APIReturn APIData;
            try
            {
                APIData = await PerDiemAPI.GetLastUpdateDate();
            }
            catch (Exception ex)
            {
                await DisplayAlert("ERROR", ex.Message, "OK");
                return null;
            }

            var data = APIData.Data;

            if (data != null)
            {
                // Data is JSON text for a list of LastUpdated records. OnAppearing reads only the
                // first record's FY and Updated values.
                List<LastUpdated> DataToUpdate = Newtonsoft.Json.JsonConvert.DeserializeObject<List<LastUpdated>>(data);

                return DataToUpdate;
            }

            else return null;
        }
        /// <summary>
        /// Asks for a line of text on a modal page. Gives the text on OK and null when the page
        /// is dismissed with Cancel.
        /// </summary>
        public static Task<string> InputBox(INavigation navigation)
        {
            // The Task returned below completes only when OK or Cancel is pressed, so the caller's
            // await waits until then.
            TaskCompletionSource<string> result = new TaskCompletionSource<string>();
            Entry input = new Entry { Placeholder = "Email subject" };
            Button ok = new Button { Text = "OK" };
            Button cancel = new Button { Text = "Cancel" };
            ContentPage page = new ContentPage
            {
                Content = new StackLayout { Padding = 20, Children = { new Label { Text = "Enter a subject" }, input, ok, cancel } }
            };
            ok.Clicked += async (sender, e) =>
            {
                await navigation.PopModalAsync();
                // The pop comes before SetResult, so the subject page is gone when the caller
                // resumes. input.Text is null for an entry never typed in, and ?? turns that into
                // "", which callers tell apart from Cancel's null.
                result.SetResult(input.Text ?? "");
            };
            cancel.Clicked += async (sender, e) =>
            {
                await navigation.PopModalAsync();
                result.SetResult(null);
            };
            // The push is not awaited, so the method returns the pending Task at once.
            navigation.PushModalAsync(page);
            return result.Task;
        }
        #endregion Location Services
        /// <summary>
        /// Runs each time the page comes on screen. It refreshes the local fiscal-year bounds and
        /// checks once a day for newer rate data. After the first session it also locates the
        /// device when no destination is set, subscribes to the app-wide messages, and fills the
        /// month and fiscal-year tabs.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A session count of 0 marks the first launch, and both blocks below are skipped then.
            int sessioncount = App.PerDiemRepo.GetSession();

            

            MonthlyButton.FontSize = 14;
            RangeButton.FontSize = 14;
            FiscalButton.FontSize = 14;
            TitleHeader.FontSize = 20;
            TitleSubHeader.FontSize = 13;
            Month1.FontSize = 12;
            Lodging1.FontSize = 12;
            MIE1.FontSize = 12;
            MIE2.FontSize = 12;
            MonthDR.FontSize = 12;
            RateDR.FontSize = 12;
            NightsDR.FontSize = 12;
            LodgingDR.FontSize = 12;
            LodgingMon.FontSize = 12;
            DailyRateMon.FontSize = 12;
            MIE1Mon.FontSize = 12;
            MIE2Mon.FontSize = 12;
            MIE3Mon.FontSize = 12;
            MIE4Mon.FontSize = 12;
            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("Resources_Tapped");
            // The arrow handlers use these bounds to hide arrows that would go past the local
            // data.
            App.EarliestLocalFiscalYear = App.PerDiemRepo.EarliestLocalFiscalYear();
            App.LatestLocalFiscalYear = App.PerDiemRepo.LatestLocalFiscalYear();
            App.CurrentFiscalYear = CalendarDateToFiscalYear(System.DateTime.Today);

            // The built-in default date is earlier than today, so a preference never written
            // always allows the daily check.
            App.DateLastPhonedHome = Preferences.Get("DateLastPhonedHome", new DateTime(2018, 1, 1));
            App.LocalDataDate = Preferences.Get("LocalDataDate", new DateTime(2018, 1, 1));
            // The first launch, with no session yet, checks for updates in LoadDataPage.
            if (sessioncount != 0)
            {
                // At most one check per calendar day: DateLastPhonedHome is set to today right
                // after the call, even when it returns null. LaunchIntroData being true skips the
                // check.
                if (App.CheckConnection() && App.DateLastPhonedHome < DateTime.Today && App.LaunchIntroData != true)
                {
                    List<LastUpdated> DataToUpdate = await LastUpdateDate();
                    Preferences.Set("DateLastPhonedHome", DateTime.Today);
                    // Newer data means a fiscal year beyond the latest local one, or an Updated
                    // date later than LocalDataDate. Only the first record is compared.
                    if (DataToUpdate != null && DataToUpdate.Count > 0 && (short.Parse(DataToUpdate[0].FY) > short.Parse(App.LatestLocalFiscalYear) || DateTime.Parse(DataToUpdate[0].Updated) > App.LocalDataDate))
                    {
                        // The download needs Connectivity to report full Internet access;
                        // App.CheckConnection alone got the code this far.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            await UpdateDatabase.GetLatestData(DataToUpdate[0].FY);
                        }
                        else
                        {
                            await DisplayAlert("Data Download Required", "Your Per Diem rates weren't downloaded when connected to the internet. Launch the app at least once when online.", "OK");
                            // Ends the app process once the alert has been dismissed.
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                        }

                    }
                }
            }
            if (sessioncount != 0)
            {
                // The subscription is made before GetCurentLocation because that method sends
                // CurrentLocationSet to this page. OnDisappearing removes the subscription again.
                if (App.CurrentDestination == null & App.CheckConnection())
                {
                    MessagingCenter.Subscribe<ContentPage, PerDiemDestinationRate>(this, "CurrentLocationSet", (sender, arg) =>
                    {
                        CurrentLocationSet(arg);
                    });

                    await GetCurentLocation();
                }

                // This applies only before the first NewLocationSelected subscription of the app
                // run. PopulateMonthTab, called next, sets the label itself, from
                // App.SearchLocation or to its no-location text.
                if (App.CurrentDestination == null & !App.NewLocationSelectedSubcribed & !App.CheckConnection())
                {
                    DestinationCityState.Text = "offline search"; 
                    PopulateMonthTab();
                }

                // The App flags make each of these subscriptions happen once per app run, on the
                // first page instance to appear. Later instances do not subscribe.
                if (!App.NewLocationSelectedSubcribed)
                {
                    MessagingCenter.Subscribe<ContentPage>(this, "NewLocationSelected", (sender) =>
                    {
                        NewLocationSelected();
                    });

                    App.NewLocationSelectedSubcribed = true;
                }

                if (!App.DestinationIDChangedForLocationSubscribed)
                {
                    MessagingCenter.Subscribe<ContentPage, string>(this, "DestinationIDChangedForLocation", (sender, arg) =>
                    {
                        DestinationIDChangedForLocation(arg);
                    });

                    App.DestinationIDChangedForLocationSubscribed = true;
                }

                if (App.CurrentDestination != null & App.CheckConnection())
                {

                    PopulateMonthTab();
                    // IncreaseMonth hides when the current fiscal year is beyond the latest local
                    // one. The & keeps an arrow already hidden by IncreaseMonth_Clicked hidden.
                    IncreaseMonth.IsVisible = IncreaseMonth.IsVisible & short.Parse(App.CurrentFiscalYear) <= short.Parse(App.LatestLocalFiscalYear);
                    // Passing the destination's own fiscal year makes PopulateFiscalYearTab use it
                    // for the breakdown lookup.
                    PopulateFiscalYearTab(App.CurrentDestination.FiscalYear);

                    // A second API call in this method. The forward fiscal arrow shows only when
                    // the API reports a fiscal year later than the destination's; on null, its
                    // visibility is left as it was.
                    List<LastUpdated> latestFYFromAPI = await LastUpdateDate();

                    if (latestFYFromAPI != null && latestFYFromAPI.Count > 0)
                        IncreaseFiscalYear.IsVisible = short.Parse(App.CurrentDestination.FiscalYear) < short.Parse(latestFYFromAPI[0].FY);
                }

                else
                {
                    // Offline, or still without a destination after locating, the month tab is
                    // filled from what App holds or shows its no-location text.
                    PopulateMonthTab();
                }
            }

        }

        protected override void OnDisappearing()
        {
            // Only CurrentLocationSet is removed on leaving. The range-tab and app-wide
            // subscriptions stay in place.
            MessagingCenter.Unsubscribe<ContentPage, PerDiemDestinationRate>(this, "CurrentLocationSet");
        }

    }
}
