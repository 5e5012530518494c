/*
 * Shows per-diem destination rates for the trip's fiscal years and lets the user pick one
 * destination at the start and one at the end of the range. The constructor fills startList from
 * the first year in the dictionary's enumeration order and endList from each later year, so with
 * three or more years only the last one stays shown. Accept needs both picks, stores each pick's
 * destination ID under its fiscal year, sends the dates and IDs as "PopulateRangeTab" through
 * MessagingCenter, then returns to the previous page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PerDiem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RangeDestinationRefinementPage : ContentPage
    {
        DateRange tripRange;
        /// <summary>
        /// Keyed by fiscal year, one destination ID per year; a second Accept sets the same keys
        /// again.
        /// </summary>
        Dictionary<string, string> DIDsForEachYear = new Dictionary<string, string>();

        public RangeDestinationRefinementPage(DateRange tripDates, Dictionary<string, List<PerDiemDestinationZip>> DIDsByYear)
        {
            InitializeComponent();

            tripRange = tripDates;
            bool firstYear = true;

            foreach (var year in DIDsByYear)
            {
                List<PerDiemDestinationRate> rate = App.PerDiemRepo.GetCityStateCountiesByIDs(year.Key, year.Value);
                foreach (var r in rate)
                {
                    // Tags each rate with its year so Accept can key the chosen destination ID by
                    // fiscal year.
                    r.FiscalYear = year.Key;

                    if (r.City.ToUpper() == "STANDARD RATE")
                    {
                        r.County = "Applies for all locations without specified rates";
                    }
                }

                if(firstYear)
                {
                    firstYear = false;
                    startList.ItemsSource = rate;
                    // Sizes the list at 50 units per row, so 4 rates give a height of 200.
                    startList.HeightRequest = rate.Count * 50;
                }
                else
                {
                    endList.ItemsSource = rate;
                    endList.HeightRequest = rate.Count * 50;
                }
            }

        }

        void OnStartItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }
        void OnEndItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        } 

        private void Accept_Clicked(object sender, EventArgs e)
        {
            if (startList.SelectedItem == null || endList.SelectedItem == null)
            {
                DisplayAlert("Select both Start and End destination", "", "OK");
                return;
            }

            DIDsForEachYear[(startList.SelectedItem as PerDiemDestinationRate).FiscalYear] = (startList.SelectedItem as PerDiemDestinationRate).DestinationID;
            // If both picks share a fiscal year, the end pick's ID replaces the start pick's under
            // that key.
            DIDsForEachYear[(endList.SelectedItem as PerDiemDestinationRate).FiscalYear] = (endList.SelectedItem as PerDiemDestinationRate).DestinationID;

            DateRangeTabParams dateParams = new DateRangeTabParams(){ Dates = tripRange, IDsByYear = DIDsForEachYear };

            MessagingCenter.Send<ContentPage, DateRangeTabParams>(this, "PopulateRangeTab", dateParams);
            this.Navigation.PopAsync();
        }
    }
}
