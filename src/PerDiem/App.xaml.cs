using System;
using System.Linq;

using Xamarin.Forms;
using PerDiem.Models;
using PerDiem.Services;
using Xamarin.Essentials;

namespace PerDiem
{
    public partial class App : Application
    {
        /// <summary>
        /// This property holds the Per Diem Repository for results stored locally from a
        /// previous search.
        /// </summary>
        public static PerDiemRepository PerDiemRepo { get; private set; }

        /// <summary>
        /// This field stores the 3-character value for the month that the user chooses
        /// when running the Per Diem Repo search
        /// </summary>
        public static string SearchShortMonth { get; set; }

        /// <summary>
        /// This field stores the 4-character fiscal year value the user chooses
        /// when running repo searches
        /// </summary>
        public static string SearchFiscalYear { get; set; }

        /// <summary>
        /// This field stores the Current Fiscal Year (October 1 up to September 30)
        /// </summary>
        public static string CurrentFiscalYear { get; set; }

        /// <summary>
        /// This field stores the latest fiscal year for the local database on the device for saved locations
        /// </summary>
        public static string LatestLocalFiscalYear { get; set; }

        /// <summary>
        /// This field stores the earliest fiscal year for the local database on the device for saved locations
        /// </summary>
        public static string EarliestLocalFiscalYear { get; set; }

        /// <summary>
        /// This field stores the CurrentDestination that the user is on
        /// </summary>
        public static PerDiemDestinationRate CurrentDestination { get; set; }

        /// <summary>
        /// This field stores the MonthCurrentDestination that the user is on
        /// </summary>
        public static PerDiemDestinationRate MonthCurrentDestination { get; set; }

        /// <summary>
        /// This field stores the RangeCurrentDestination that the user is on
        /// </summary>
        public static PerDiemDestinationRate RangeCurrentDestination { get; set; }

        /// <summary>
        /// This field stores the FiscalCurrentDestination that the user is on
        /// </summary>
        public static PerDiemDestinationRate FiscalCurrentDestination { get; set; }

        /// <summary>
        /// This stores the last time that we connected to the service
        /// </summary>
        public static DateTime DateLastPhonedHome { get; set; }

        /// <summary>
        /// This stores the date of the local data, according to the maintenance routine
        /// that was last successfully ran
        /// </summary>
        public static DateTime LocalDataDate { get; set; }


        /// <summary>
        /// This field stores the current search location details so that they persist to
        /// the locationsearch page in the event data has been uploaded
        /// </summary>
        public static SearchLocation SearchLocation { get; set; }


        /// <summary>
        /// This field stores the preferred home location
        /// </summary>
        public static InitialLocation InitialLocation { get; set; }


        /// <summary>
        /// This field stores if the subscription for a newly selected location has been added or not
        /// </summary>
        public static bool NewLocationSelectedSubcribed { get; set; }


        /// <summary>
        /// This field stores if the subscription for a changed destination id has been added or not
        /// </summary>
        public static bool DestinationIDChangedForLocationSubscribed { get; set; }


        /// <summary>
        /// This field stores a field indicating that this is the first launch,
        /// which will be used to display Intro content
        /// </summary>
        public static bool LaunchIntroData { get; set; }

        public App(string dbPath)
        {
            // Runs first so the resources declared in App.xaml are loaded before any page is
            // built.
            InitializeComponent();
            // The repository is created before MainPage, so pages can use PerDiemRepo from their
            // first load.
            PerDiemRepo = new PerDiemRepository(dbPath);

            //current destination used for reporting
            App.CurrentDestination = null;

            //on launching the app, create a search location to store the city, state, and county so if we navigate away
            //from the search page the search data will persist
            App.SearchLocation = new SearchLocation()
            {
                City = "",
                State = "",
                County = ""
            };

            //stores the preferred home location, if any
            App.InitialLocation = new InitialLocation()
            {
                City = "",
                State = "",
                County = ""
            };

            //for the value of the location picklist
            App.NewLocationSelectedSubcribed = false;

            //setting the destination id to acquire when finding a new location
            App.DestinationIDChangedForLocationSubscribed = false;
            
            // Starts false on every construction of App, like the other shared state reset above.
            App.LaunchIntroData = false;

            // Set last, after all static state is in place; the location fields start as empty
            // strings rather than null.
            this.MainPage = new NavigationPage(new MainPage())
            {
                BarBackgroundColor = Color.FromHex("186699"),
                BarTextColor = Color.White
            };

        }

        /// <summary>
        /// A start after the first, with a session recorded, shows what is new until its button
        /// stores PresentedNewFeatures.
        /// </summary>
        protected override void OnStart()
        {
            if (PerDiemRepo.GetSession() > 0 && Preferences.Get("PresentedNewFeatures", "") != "True")
            {
                MainPage.Navigation.PushModalAsync(new NewStuffPage());
            }
        }
        protected override void OnSleep()
        {
        }
        protected override void OnResume()
        {
        }

        /// <summary>
        /// Returns true only for full internet access; every other state counts as offline.
        /// </summary>
        public static bool CheckConnection()
        {
            NetworkAccess accessType = Connectivity.NetworkAccess;
            // Starts false, so a NetworkAccess value with no case below also reports no
            // connection.
            bool returnValue = false;
            switch (accessType)
            {
                case NetworkAccess.Internet:
                    // Connetion to internet is available
                    returnValue = true;
                    break;
                // Limited access, such as a network behind a sign-in page, is treated as no
                // connection.
                case NetworkAccess.ConstrainedInternet:
                    returnValue = false;
                    break;
                case NetworkAccess.Local:
                    // Only local network access
                    returnValue = false;
                    break;
                case NetworkAccess.Unknown:
                    returnValue = false;
                    break;
                case NetworkAccess.None:
                    // No connectivity
                    returnValue = false;
                    break;
            }

            return returnValue;
        }
    }
}
