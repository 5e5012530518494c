using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xam.Plugin.SimpleAppIntro;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PerDiem.Services;

namespace PerDiem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadDataPage : ContentPage
    {
        SimpleAppIntro welcomePage;
        float progress = 0;

        public LoadDataPage(SimpleAppIntro welcomePage)
        {
            InitializeComponent();
            this.welcomePage = welcomePage;
        }
        /// <summary>
        /// Returns the server's last-update list. On a fetch failure it alerts that data must be
        /// downloaded online, then ends the process.
        /// </summary>
        async Task<List<LastUpdated>> LastUpdateDate()
        {
            APIReturn apiReturn = null;


            try
            {
                apiReturn = await PerDiemAPI.GetLastUpdateDate();
                // A failed call comes back without Data and ends the same way.
                if (apiReturn.Data == null)
                    throw new HttpRequestException(apiReturn.Error);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAnalyticsService>().LogEvent("LoadDataPage_DataNotDownloaded");
                await DisplayAlert("Data Download Required", "Your Per Diem rates weren't downloaded when connected to the internet. Launch the app at least once when online.", "OK");
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return null;
            }
            var json = apiReturn.Data;
            
            if (json != null)
                return JsonConvert.DeserializeObject<List<LastUpdated>>(json);

            return null;
        }


        public async Task<bool> UpdateDataLaunch()
        {
            // The fixed default applies when the preference was never set. It makes any later
            // server Updated date count as newer, so a first run downloads.
            App.DateLastPhonedHome = Preferences.Get("DateLastPhonedHome", new DateTime(2018, 1, 1));

            // Every time the app is fired, check the API to see if there is new data to download
            App.LocalDataDate = Preferences.Get("LocalDataDate", new DateTime(2018, 1, 1));

            List<LastUpdated> lastUpdateds = await LastUpdateDate();
            // Set the Date Last Checked for Updates
            Preferences.Set("DateLastPhonedHome", DateTime.Today);
            // Only the first entry is compared, and an empty list downloads nothing. Either a
            // higher server FY or a newer Updated triggers the download, so an FY one above local
            // downloads even with an older Updated.
            if (lastUpdateds != null && lastUpdateds.Count > 0 && ((short.Parse(lastUpdateds[0].FY) > short.Parse(App.LatestLocalFiscalYear)) || DateTime.Parse(lastUpdateds[0].Updated) > App.LocalDataDate))
            {
                // create a slight visual delay on the progress marker in order shos the Per Diem Data Downloading message
                await Task.Delay(4005);

                await UpdateDatabase.GetLatestData(lastUpdateds[0].FY, this);
            }

            App.LaunchIntroData = true;
            return true;
        }

        /// <summary>
        /// ProgressBar values run from 0 to 1. Each call animates linearly to the given value over
        /// 100 ms.
        /// </summary>
        public async Task SetProgressAsync(float progress)
        {
            await downloadProgress.ProgressTo(progress, 100, Easing.Linear);
        }

        /// <summary>
        /// The order matters: finish the update check, remove this page, then show the intro.
        /// </summary>
        protected override async void OnAppearing()
        {
            progress += 0.5f;
            await UpdateDataLaunch();
            Navigation.PopModalAsync();
            Navigation.PushModalAsync(welcomePage);
        }
    }
}
