/*
 * Modal page whose button handler stores "PresentedNewFeatures" in Preferences and then closes
 * itself.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PerDiem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewStuffPage : ContentPage
    {
        public NewStuffPage()
        {
            InitializeComponent();
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            // Stored as the string "True", not a bool, so readers must compare strings.
            Preferences.Set("PresentedNewFeatures", "True");
            Navigation.PopModalAsync();
        }
    }
}
