using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PerDiem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RangeSelectionPage : ContentPage
    {
        public RangeSelectionPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes this modal page and sends the chosen trip dates as "DateRangeSet", which the
        /// date range tab listens for while it is active.
        /// </summary>
        private async void Done_Clicked(object sender, EventArgs e)
        {
            DateRange tripDates = new DateRange { start = startDate.Date, end = endDate.Date };
            await Navigation.PopModalAsync(false);
            MessagingCenter.Send<ContentPage, DateRange>(this, "DateRangeSet", tripDates);
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(false);
        }
    }
}
