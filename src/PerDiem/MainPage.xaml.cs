/*
 * Builds the tabbed root page with location and FAQ tabs. It logs an analytics event with the
 * device platform and model, then styles the tab bar. When the repository reports zero sessions,
 * it pushes LaunchIntro modally to start the first-run flow.
 */
using PerDiem.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PerDiem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        string zip = "";
        string state = "", city = "";

        string fiscalYear, database;

        readonly ContentPage tabUseLocationPage;
        readonly ContentPage tabFAQPage;
        readonly ContentPage pageLaunchIntro;

        public MainPage()
        {
            InitializeComponent();
            DependencyService.Get<IAnalyticsService>().LogEvent("MainPage", DeviceInfo.Platform.ToString(), DeviceInfo.Model);

            tabUseLocationPage = new UseLocationPage();
            tabFAQPage = new FAQPage();

            Children.Add(new UseLocationPage());
            Children.Add(new FAQPage());
            
            // Get the number of times the user has launched the app so far
            if (App.PerDiemRepo.GetSession() == 0)
            {
                // A session count of zero means neither intro handler has yet called
                // InsertSession.
                pageLaunchIntro = new LaunchIntro();
                SwitchToUseLocation(pageLaunchIntro);
            }

            BarBackgroundColor = Color.FromHex("#222222");
            BarTextColor = Color.White;
            UnselectedTabColor = Color.Gray;
        }

        /// <summary>
        /// async void, so callers cannot await the push; a null page is ignored.
        /// </summary>
        public async void SwitchToUseLocation(Page pageToPush)
        {
            if (pageToPush != null)
            {
                await Navigation.PushModalAsync(pageToPush);
            }

        }
    }
}
