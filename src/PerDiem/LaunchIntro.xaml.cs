/*
 * Runs the first-launch flow. The constructor builds a five-slide SimpleAppIntro, hands it to a
 * LoadDataPage and pushes that loading page modally. LoadDataPage's OnAppearing awaits
 * UpdateDataLaunch, pops itself and only then pushes the intro, so any data download finishes
 * before the slides appear. The Skip and Done handlers end the flow the same way. Each records
 * "skipIntro" under the "firstTimeUser" property, saves it, inserts a session row, pops the modal
 * and, on Android only, installs a fresh MainPage inside a NavigationPage.
 */
using System;
using System.Collections.Generic;
using PerDiem;
using Xam.Plugin.SimpleAppIntro;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PerDiem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LaunchIntro : ContentPage
    {
        /// <summary>
        /// Loading page that carries the intro; assigned once in the constructor and never
        /// replaced.
        /// </summary>
        readonly ContentPage LoadDataPage;

        public LaunchIntro()
        {
            InitializeComponent();

            // Slides appear in list order, each with its own image file and the same font
            // attributes and the numbers 24 and 16.
            var slideItems = new List<object>();
            slideItems.Add(new Slide(new SlideConfig(null, null, "#183a56", "Transparent", "#FFFFFF", "#f7d9e3", "intro01welcome.jpg", FontAttributes.Bold, FontAttributes.Italic, 24, 16)));
            slideItems.Add(new Slide(new SlideConfig(null, null, "#FFFFFF", "Transparent", "#FFFFFF", "#efe3e7", "intro02currentlocation.jpg", FontAttributes.Bold, FontAttributes.Italic, 24, 16)));
            slideItems.Add(new Slide(new SlideConfig(null, null, "#FFFFFF", "transparent", "#FFFFFF", "#d6d6d6", "intro03offlinesearch.jpg", FontAttributes.Bold, FontAttributes.Italic, 24, 16)));
            slideItems.Add(new Slide(new SlideConfig(null, null, "#FFFFFF", "transparent", "#FFFFFF", "#d6d6d6", "intro04favorites.jpg", FontAttributes.Bold, FontAttributes.Italic, 24, 16)));
            slideItems.Add(new Slide(new SlideConfig(null, null, "#FFFFFF", "transparent", "#FFFFFF", "#d6d6d6", "intro05exportresults.jpg", FontAttributes.Bold, FontAttributes.Italic, 24, 16)));

            // The Skip and Done callbacks wired below are what end the intro; without them the
            // modal stack is never popped.
            var simpleWelcomePage = new SimpleAppIntro(slideItems)
            {
                ShowPositionIndicator = true,
                ShowSkipButton = true,
                ShowNextButton = true,
                DoneText = "Finish",
                NextText = "Next",
                SkipText = "",
                BarColor = "#cccccc",
                SkipButtonBackgroundColor = "Transparent",
                DoneButtonBackgroundColor = "#FFFFFF",
                NextButtonBackgroundColor = "#FFFFFF",
                SkipButtonTextColor = "#FFFFFF",
                NextButtonTextColor = "#000000",
                DoneButtonTextColor = "#000000",
                SkipButtonImage = "button_skip.png",
                OnSkipButtonClicked = OnSkipButtonClicked,
                OnDoneButtonClicked = OnDoneButtonClicked
            };

            // The intro is not pushed directly; LoadDataPage pushes it after its data update
            // completes.
            LoadDataPage = new LoadDataPage(simpleWelcomePage);
            // Not awaited, so the constructor returns before the modal push finishes.
            Navigation.PushModalAsync(LoadDataPage);
        }

        /// <summary>
        /// Only calls the base method; there is nothing to await.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        void Open_Static_Clicked(System.Object sender, System.EventArgs e)
        {

        }
        void OnButtonClicked()
        {
            Console.WriteLine("Success!");
        }

        void OnSwitchClicked(bool isToggled)
        {
            Console.WriteLine("Enable Location Services Here and prompt user");
        }

        /// <summary>
        /// Inserting a session makes MainPage's GetSession check non-zero on later launches, so the
        /// intro is not shown again.
        /// </summary>
        void OnSkipButtonClicked()
        {
            App.Current.Properties["firstTimeUser"] = "skipIntro";
            // Not awaited, so the pop and page swap below run before the save completes.
            App.Current.SavePropertiesAsync();
            App.PerDiemRepo.InsertSession();
            Navigation.PopModalAsync(false);

            // On other platforms only the modal is popped and the existing root stays in place.
            if (Device.RuntimePlatform == Device.Android)
            {
                Application.Current.MainPage = new NavigationPage(new MainPage())
                {
                    BarBackgroundColor = Color.FromHex("186699"),
                    BarTextColor = Color.White
                };
            }
        }

        /// <summary>
        /// Same steps as OnSkipButtonClicked, so finishing and skipping leave identical state;
        /// change both together.
        /// </summary>
        void OnDoneButtonClicked()
        {
            App.Current.Properties["firstTimeUser"] = "skipIntro";
            App.Current.SavePropertiesAsync();
            App.PerDiemRepo.InsertSession();
            Navigation.PopModalAsync(false);

            if (Device.RuntimePlatform == Device.Android)
            {
                Application.Current.MainPage = new NavigationPage(new MainPage())
                {
                    BarBackgroundColor = Color.FromHex("186699"),
                    BarTextColor = Color.White
                };
            }
        }
    }
}
