using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PerDiem
{
    public partial class DestinationRefinementPage : ContentPage
    {
        private String fiscalYear = null,
            messageFlag = null;

        public DestinationRefinementPage(String fYear, List<PerDiemDestinationZip> DIDs, String title, String tab)
        {
            InitializeComponent();

            // set the header
            this.Header.Text = title;

            // save the fiscal year
            this.fiscalYear = fYear;

            // save the message flag that was passed to this page
            this.messageFlag = tab;

            // we need to fill the list with the locations
            List<PerDiemDestinationRate> lDestinationDetail;

            lDestinationDetail = App.PerDiemRepo.GetCityStateCountiesByIDs(fiscalYear, DIDs);

            // now we have a list that has each destination detail as the itemsource for a listview
            foreach (PerDiemDestinationRate dest in lDestinationDetail)
            {
                // The match ignores case, and only the default rate row gets its detail text
                // replaced with this label.
                if (dest.City.ToUpper() == "STANDARD RATE")
                {
                    dest.County = "Applies for all locations without specified rates";

                }
            }

            this.destinationList.ItemsSource = lDestinationDetail;
            // Each row is given about 50 units of height, so four destinations request 200.
            this.destinationList.HeightRequest = lDestinationDetail.Count * 50;
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PopModalAsync(false);
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            PerDiemDestinationRate selectedItem = e.SelectedItem as PerDiemDestinationRate;
            // This uses the fiscal year saved by the constructor, so the rates match the year that
            // was searched.
            App.CurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(fiscalYear, selectedItem.DestinationID, null);

            // A tab value means the message carries it, so the listening screen can tell which
            // location changed. Without one, a plain new-location message is sent instead.
            if (this.messageFlag != null)
            {
                MessagingCenter.Send<ContentPage, string>(this, "DestinationIDChangedForLocation", messageFlag);
            }
            else
            {
                MessagingCenter.Send<ContentPage>(this, "NewLocationSelected");
            }

            // The messages go out before this modal closes, so other screens already hold the new
            // destination.
            await this.Navigation.PopModalAsync(false);

        }
    }
}
