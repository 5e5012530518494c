/*
 * Searches per diem destinations as the user types and lets them pick one, either from the results
 * or from stored recent and favorite lists. Each query goes to App.PerDiemRepo with the fYear
 * field: a two-character entry as a state filter, a longer all-digit entry as a ZIP prefix, any
 * other longer entry as a city prefix. Picking a result turns it into destination IDs. Exactly one
 * ID loads App.CurrentDestination, sends "NewLocationSelected" and pops the page; zero or several
 * open a DestinationRefinementPage. Recents (five slots) and favorites (three slots) live in
 * Preferences as "@"-joined strings under numbered keys, with Recents_Index and Favorites_Index as
 * their counts, and each change rewrites those keys and rebuilds the lists through GetRecents or
 * GetFavorites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;


namespace PerDiem
{
    public partial class SearchPage : ContentPage
    {
        private String dbase;
        /// <summary>
        /// Fiscal year passed to every repository query on this page; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private String fYear;

        /// <summary>
        /// Toggles between two views: the favorites/recents panel when the box is empty, and the
        /// results list otherwise. The trimmed length picks the query. Two characters filter by
        /// state. Three or more digits match a ZIP prefix. Three or more other characters match a
        /// city prefix. A single character hides the panel but leaves destinationList showing
        /// whatever ItemsSource it already had.
        /// </summary>
        void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // These are reset on every keystroke so each branch below only needs to switch on what
            // it shows.
            noMatchLabel.IsVisible = false;
            location_button.IsVisible = false;
            favesRecentslists.IsVisible = false;


            // A cleared box drops the results and brings back the favorites/recents panel and the
            // current-location button.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                destinationList.ItemsSource = null;
      
                noMatchLabel.IsVisible = true;
                matchLabel.IsVisible = false;
                favesRecentslists.IsVisible = true;
                location_button.IsVisible = true;
                destinationList.IsVisible = false;
                return;
            }
            else
            {
                destinationList.IsVisible = true;
                matchLabel.IsVisible = true;
                favesRecentslists.IsVisible = false;
            }
            List<PerDiemDestinationRate> destinations;
            // Trimming means "  va " is handled as the two-character state filter "va".
            string search = e.NewTextValue.Trim();

            // Text made only of spaces is not empty, so it passes the check above and is caught
            // here after Trim. Unlike the empty case, the favorites/recents panel stays hidden.
            if (string.IsNullOrWhiteSpace(search))
            {
                destinationList.ItemsSource = null;
                noMatchLabel.IsVisible = true;
                matchLabel.IsVisible = false;
                location_button.IsVisible = true;
                return;
            }

            // Two characters are passed unchanged to GetDestinationsByState. If the repository
            // returns null, control falls through, and because the length is not greater than 2,
            // no later branch changes the list.
            if (search.Length ==  2) //State Filter
            {
                List<PerDiemDestinationRate> destinationsFiltered = App.PerDiemRepo.GetDestinationsByState(fYear, search);
                if (destinationsFiltered != null)
                {
                    // An empty state result shows the no-match label over an empty list rather
                    // than clearing ItemsSource.
                    noMatchLabel.IsVisible = destinationsFiltered.Count == 0 ? true : false;
                    destinationList.ItemsSource = destinationsFiltered;
                    return;
                }
            }

            if (search.Length < 0)
            {
                favesRecentslists.IsVisible = false;
                return;
            }
            if (search.Length > 2)
            {
                // ZIP searches apply only from the third digit on, so "22" takes the state branch
                // above instead.
                if (IsDigitsOnly(search))
                {
                    // The trailing "%" is appended as a wildcard, so typing "223" sends "223%" and
                    // matches every ZIP starting with those digits.
                    search += "%";
                    destinations = App.PerDiemRepo.GetDestinationByPartialZip(fYear, search);
                    noMatchLabel.IsVisible = destinations.Count == 0 ? true : false;
                    matchLabel.IsVisible = destinations.Count == 0 ? false : true;
                    destinationList.ItemsSource = destinations;
                }
                else
                {
                    search += "%";
                    // City lookup comes first. GetPartialCityUSPS2 is only a fallback or a
                    // supplement, depending on how many rows this returns.
                    destinations = App.PerDiemRepo.GetPartialCity(fYear, search);
                    //If no cities found, try zips
                    if (destinations.Count == 0)
                    {
                        // When this fallback returns one or two rows, the c <= 2 block below
                        // queries the same source again. The CityState filter there drops the
                        // repeats, so each row appears once.
                        destinations = App.PerDiemRepo.GetPartialCityUSPS2(fYear, search); //Partial city
                        noMatchLabel.IsVisible = destinations.Count == 0 ? true : false;
                        matchLabel.IsVisible = destinations.Count == 0 ? false : true;
                        destinationList.ItemsSource = destinations;
                    }

                    int c = destinations.Count;

                    // Short city results are widened with rows from the second source. For
                    // example, if GetPartialCity returns "Alba, TX" and GetPartialCityUSPS2
                    // returns "Alba, TX" and "Albany, NY", the list becomes "Alba, TX" then
                    // "Albany, NY".
                    if (c <= 2)
                    {
                        if (destinations.Count != 0)
                        {
                            List<PerDiemDestinationRate> destinations2 = App.PerDiemRepo.GetPartialCityUSPS2(fYear, search);
                            // Original rows keep their order at the front, and only rows whose
                            // CityState is not already present are appended.
                            destinations = destinations.Concat(destinations2.Where(place => !destinations.Any(d => d.CityState == place.CityState))).ToList();
                        }
                        else
                        {
                            // Reached when both sources returned nothing above, so this repeats
                            // the fallback query and usually yields an empty list and the no-match
                            // label.
                            destinations = App.PerDiemRepo.GetPartialCityUSPS2(fYear, search);
                        }

                        // matchLabel is not touched on this path, so it keeps the visible state
                        // set before the queries ran.
                        noMatchLabel.IsVisible = destinations.Count != 0 ? false : true;
                        destinationList.ItemsSource = destinations;
                    }
                    else
                    {
                        // Three or more city matches are shown as returned, without consulting the
                        // second source.
                        noMatchLabel.IsVisible = destinations.Count == 0 ? true : false;
                        matchLabel.IsVisible = destinations.Count == 0 ? false : true;
                        destinationList.ItemsSource = destinations;
                    }
                }

            }


        }

        /// <summary>
        /// Results can hold either CityStateCounty or PerDiemDestinationRate rows. The exact
        /// runtime type name decides the branch, and anything else is cast with "as" to
        /// PerDiemDestinationRate.
        /// </summary>
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem.GetType().ToString() == "PerDiem.CityStateCounty")
            {
                var item = e.SelectedItem as CityStateCounty;
                SelectCityStateCounty(item);
            }
            else
            {
                var item = e.SelectedItem as PerDiemDestinationRate;
                SelectDestinationRate(item);
            }
        }
   
        /// <summary>
        /// Turns a CityStateCounty pick into a destination. Entries with a DestinationID use it
        /// directly. Otherwise the city, state and county are mapped to ZIP codes and then to
        /// destination IDs, and only in that case is the pick written to recents.
        /// </summary>
        public async void SelectCityStateCounty(CityStateCounty selectedItem)
        {

            // Alaska, Hawaii, the territories, the military postal codes and the freely associated
            // states are rejected, so only continental destinations reach the repository.
            List<string> excludedStates = new List<string> { "AK", "HI", "AS", "GU", "CM", "PR", "VI", "AA", "AE", "AP", "FM", "MH", "PW" };
            if (excludedStates.Contains(selectedItem.State))
            {
                // After the alert the page stays open and nothing is stored or navigated.
                await DisplayAlert("Continental US Only", "GALVIVO only has per diem data for Continental US (CONUS) destinations.  For US destinations outside CONUS, check the DOD website.", "OK");
            }
            else
            {
                // App.SearchLocation is updated before the destination lookup, so it holds the
                // picked place even if the user goes on to refine among several destinations.
                App.SearchLocation.City = selectedItem.City;
                App.SearchLocation.State = selectedItem.State;
                App.SearchLocation.County = selectedItem.County;

                List<PerDiemDestinationZip> realDestinationIDs = new List<PerDiemDestinationZip>();

                if (selectedItem.DestinationID != null)
                {
                    PerDiemDestinationZip obj = new PerDiemDestinationZip();
                    obj.DestinationID = selectedItem.DestinationID;
                    realDestinationIDs.Add(obj);
                }
                else
                {
                    List<USPS> zips = App.PerDiemRepo.GetZIPsByCityStateCounty(fYear, selectedItem);
                    // One ZIP list can map to several destination IDs, and this count decides the
                    // branch below.
                    realDestinationIDs = App.PerDiemRepo.GetDestinationIDsByZIPs(fYear, zips);
                    StoreRecents(selectedItem);
                }

                //If only one returned, pass directly to calculating page.  
                if (realDestinationIDs.Count == 1)
                {
                    App.CurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(fYear, realDestinationIDs[0].DestinationID, null);
                    // The message carries only this page as sender. The selection itself is left
                    // in App.CurrentDestination and App.SearchLocation.
                    MessagingCenter.Send<ContentPage>(this, "NewLocationSelected");
                    await Navigation.PopAsync();
                }
                else
                {
                    // Both zero and several IDs land here. After the modal is pushed, this search
                    // page is popped off the navigation stack beneath it.
                    await Navigation.PushModalAsync(new DestinationRefinementPage(fYear, realDestinationIDs, "Select Primary Destination 11", null));
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Does the same as SelectCityStateCounty, but for rate rows. Here the pick is written to
        /// recents on both branches, after it is copied into a CityStateCounty, because
        /// StoreRecents only accepts that type.
        /// </summary>
        private async void SelectDestinationRate(PerDiemDestinationRate selectedItem)
        {
            //Close page; ship off
            List<string> excludedStates = new List<string> { "AK", "HI", "AS", "GU", "CM", "PR", "VI", "AA", "AE", "AP", "FM", "MH", "PW" };
            if (excludedStates.Contains(selectedItem.State))
            {
                await DisplayAlert("Continental US Only", "GALVIVO only has per diem data for Continental US (CONUS) destinations.  For US destinations outside CONUS, check the DOD website.", "OK");
            }
            else
            {
                App.SearchLocation.City = selectedItem.City;
                App.SearchLocation.State = selectedItem.State;
                App.SearchLocation.County = selectedItem.County;

                List<PerDiemDestinationZip> realDestinationIDs = new List<PerDiemDestinationZip>();

                if (selectedItem.DestinationID != null)
                {
                    PerDiemDestinationZip obj = new PerDiemDestinationZip();
                    obj.DestinationID = selectedItem.DestinationID;
                    realDestinationIDs.Add(obj);

                    CityStateCounty csc = new CityStateCounty();
                    csc.City = selectedItem.City;
                    csc.State = selectedItem.State;
                    csc.County = selectedItem.County;
                    // Copying DestinationID means the stored recent string ends with the ID, which
                    // GetRecents later uses to reload the destination.
                    csc.DestinationID = selectedItem.DestinationID;
                    StoreRecents(csc);

                }
                else
                {
                    // Without an ID the rate row is resolved through its ZIP codes. The recent
                    // entry then has a null DestinationID, so its stored string ends with an empty
                    // fourth field.
                    List<USPS> zips = App.PerDiemRepo.GetZIPsByPerDiemDestination(fYear, selectedItem);
                    realDestinationIDs = App.PerDiemRepo.GetDestinationIDsByZIPs(fYear, zips);
  
                    CityStateCounty csc = new CityStateCounty();
                    csc.City = selectedItem.City;
                    csc.State = selectedItem.State;
                    csc.County = selectedItem.County;
                    csc.DestinationID = selectedItem.DestinationID;
                    StoreRecents(csc);
                }

                //If only one returned, pass directly to calculating page.  
                if (realDestinationIDs.Count == 1)
                {
                    App.CurrentDestination = App.PerDiemRepo.GetDestinationDetailByID(fYear, realDestinationIDs[0].DestinationID, null);
                    MessagingCenter.Send<ContentPage>(this, "NewLocationSelected");
                    await Navigation.PopAsync();
                }
                else
                {
                    await Navigation.PushModalAsync(new DestinationRefinementPage(fYear, realDestinationIDs, "Select Primary Destination 22", null));
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Compares characters against '0' to '9', so only ASCII digits count. An empty string
        /// returns true, but callers only pass strings longer than two characters.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// dbase is only stored here. Queries on this page use fYear alone.
        /// </summary>
        public SearchPage(String fiscalYear, String database)
        {
            InitializeComponent();

            dbase = database;
            fYear = fiscalYear;
        }

        /// <summary>
        /// Sets the Android soft-input mode to Resize so the on-screen keyboard shrinks the window
        /// instead of covering the lists. No fiscal year is set.
        /// </summary>
        public SearchPage()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(
                              Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), 
                              Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
        }

        public SearchPage(String fiscalYear)
        {
            InitializeComponent();
            fYear = fiscalYear;
        }

        /// <summary>
        /// The tapped label's own text is the favorite state: "Add to Favorites" means the row is
        /// not yet a favorite.
        /// </summary>
        async void Cell_Tapped(object sender, EventArgs e)
        {
            CityStateCounty selectedItem = (CityStateCounty)((TappedEventArgs)e).Parameter;
            Label l = sender as Label;
            bool toggleValue = l.Text == "Add to Favorites" ? true : false;
            // Favorites are limited to three, as in Image_Tapped.
            if (toggleValue && Convert.ToInt32(Preferences.Get("Favorites_Index", 0)) >= 3)
            {
                await DisplayAlert("Maximum Number of Favorites Added", "You have added the maximum number of favorites", "OK");
                return;
            }

            // The label text is flipped before the store or remove runs, and the label is hidden
            // because the row moves to the other list after the refresh.
            l.Text = l.Text == "Add to Favorites" ? "Remove from Favorites" : "Add to Favorites";
            l.IsVisible = false;
            if (toggleValue)
                StoreFavorites(selectedItem, toggleValue);
            else
                RemoveFavorites(selectedItem, toggleValue);
            GetFavorites();
            favoritesList.IsVisible = true;
        }
        /// <summary>
        /// Only a non-null last-known location is checked for. Resolving and storing the actual
        /// location is left to UseLocationPage.GetCurentLocation, and that page is never shown.
        /// With no cached location the tap does nothing visible.
        /// </summary>
        async void CurrentLocation_Tapped(object sender, EventArgs e)
        {
            var analyticsService = DependencyService.Get<PerDiem.Services.IAnalyticsService>();
            analyticsService.LogEvent("CurrentLocation_Tapped");
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
                    var mypage = new UseLocationPage();
                    await mypage.GetCurentLocation();
                    MessagingCenter.Send<ContentPage>(this, "NewLocationSelected");
                    await Navigation.PopAsync();
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Both unsupported-feature and denied-permission failures blank the location
                // button and show the same prompt.
                currentButton.Text = "";
                await DisplayAlert("Enable Location Services", "Please enable location access for Per Diem in in your iOS settings", "OK");

            }
            catch (PermissionException)
            {
                currentButton.Text = "";
                await DisplayAlert("Enable Location Services", "Please enable location access for Per Diem in in your iOS settings", "OK");
            }
        }
        /// <summary>
        /// After the single recent is removed, every remaining row is put back into delete mode so
        /// the list stays in its edit state.
        /// </summary>
        async void DeleteRow_Tapped(object sender, EventArgs e)
        {
            // Get the ViewModel sent through the e (EventArgs) parameter

            CityStateCounty selectedItem = (CityStateCounty)((TappedEventArgs)e).Parameter;
            RemoveRecent_Single(selectedItem);
            Update_ClearAllTapped();

        }

        /// <summary>
        /// Adds a recent to favorites. The favorite count in Preferences is the capacity check, and
        /// a fourth favorite is refused with an alert.
        /// </summary>
        async void Image_Tapped(object sender, EventArgs e)
        {
            // Get the ViewModel sent through the e (EventArgs) parameter
            CityStateCounty selectedItem = (CityStateCounty)((TappedEventArgs)e).Parameter;
            Label l = sender as Label;

            int itemCount = Convert.ToInt32(Preferences.Get("Favorites_Index",0));
            int newitemCount = itemCount+1;

            if (itemCount<3)
            {
                l.IsVisible = false;
                // Height grows with the new favorite count at 70 units per entry. For example, one
                // stored favorite gives newitemCount 2 and a request of 140.
                recentsList.HeightRequest = (35 * newitemCount) + (35 * newitemCount);
                StoreFavorites(selectedItem, true);
                GetFavorites();
                favoritesList.IsVisible = true;
            }
            else
            {
                await DisplayAlert("Maximum Number of Favorites Added", "You have added the maximum number of favorites", "OK");
            }
        }

        /// <summary>
        /// Removes a favorite. RemoveFavorites also puts the place back into recents and reloads
        /// that list.
        /// </summary>
        async void Image_Tapped_Favorites(object sender, EventArgs e)
        {
            var analyticsService = DependencyService.Get<PerDiem.Services.IAnalyticsService>();
            analyticsService.LogEvent("RemoveFromFavorites");

            // Get the ViewModel sent through the e (EventArgs) parameter
            CityStateCounty selectedItem = (CityStateCounty)((TappedEventArgs)e).Parameter;
            Label l = sender as Label;

            l.IsVisible = false;
            RemoveFavorites(selectedItem, true);
            // GetRecents rebuilds rows with the star showing, so when the recents list is in edit
            // mode (status "Done"), the delete markers are re-applied.
            if (recentsStatus.Text == "Done")
            {
                Update_ClearAllTapped();
            }
            int itemCount = Convert.ToInt32(Preferences.Get("Favorites_Index", 0));

        }

        /// <summary>
        /// Flips each recent row between star mode and delete mode based on its own RecentStar
        /// value. The label's final text and color come from the last row processed. With an empty
        /// list the label is left as "Done".
        /// </summary>
        async void ClearAll_Tapped(object sender, EventArgs e)
        {
            IEnumerable cellList = recentsList.ItemsSource;
            Label l = sender as Label;
            l.Text = "Done";

            foreach (CityStateCounty csc in cellList)
            {
                l.Text = "EDIT";
                if (csc.RecentStar == false)
                {
                    csc.RecentStar = true;
                    csc.RecentDelete = false;
                    l.TextColor = Color.Gray;
                }
                else
                {
                    l.Text = "DONE";
                    l.TextColor = Color.FromHex("#186699");
                    csc.RecentStar = false;
                    csc.RecentDelete = true;
                }
            }
            recentsList.Populate(); //works.  forces repeater to populate with list values.
        }

        /// <summary>
        /// Forces every recent row into delete mode regardless of its current state. Callers use it
        /// after a reload to keep the list in edit mode.
        /// </summary>
        public void Update_ClearAllTapped()
        {
            foreach (CityStateCounty csc in recentsList.ItemsSource)
            {
                csc.RecentStar = false;
                csc.RecentDelete = true;
            }
            recentsList.Populate(); //forces repeater to populate with list values.
        }

        /// <summary>
        /// Context-menu delete; the row's item arrives as the menu item's CommandParameter.
        /// </summary>
        public void OnDelete(object sender, EventArgs e)
        {
            CityStateCounty selectedItem = (CityStateCounty)((MenuItem)sender).CommandParameter;
            RemoveRecent_Single(selectedItem);
        }

        /// <summary>
        /// Only a left swipe removes a recent; other directions are ignored.
        /// </summary>
        public void OnSwiped(object sender, SwipedEventArgs e)
        {
            switch (e.Direction)
            {
                case SwipeDirection.Left:
                    // Handle the swipe
                    CityStateCounty selectedItem = (CityStateCounty)e.Parameter;
                    RemoveRecent_Single(selectedItem);
                    // The alert is not awaited, so the handler returns while the alert is still
                    // open.
                    base.DisplayAlert("City removed", "The location "+ selectedItem.City + ", "+ selectedItem.State + " has been removed.", "OK");
                    break;
                case SwipeDirection.Right:
                    break;
                case SwipeDirection.Up:
                    break;
                case SwipeDirection.Down:
                    break;
            }
        }

        /// <summary>
        /// Tap handler for recent rows. It logs the tap and dispatches by runtime type name, like
        /// OnItemSelected.
        /// </summary>
        async void OnItemSelected2(object sender, EventArgs e)
        {
            var analyticsService = DependencyService.Get<PerDiem.Services.IAnalyticsService>();
            analyticsService.LogEvent("RecentSelected");
            var item = ((TappedEventArgs)e).Parameter;
            if (item.GetType().ToString() == "PerDiem.CityStateCounty")
            {
                var citem = item as CityStateCounty;
                SelectCityStateCounty(citem);
            }
            else
            {
                var pitem = item as PerDiemDestinationRate;
                SelectDestinationRate(pitem);
            }
        }

        /// <summary>
        /// Tap handler for favorite rows, with the same dispatch as the recents handler.
        /// </summary>
        async void OnItemSelected3(object sender, EventArgs e)
        {
            //Close page; ship off
            var analyticsService = DependencyService.Get<PerDiem.Services.IAnalyticsService>();
            analyticsService.LogEvent("FavoriteSelected");
            var item = ((TappedEventArgs)e).Parameter;
            if (item.GetType().ToString() == "PerDiem.CityStateCounty")
            {
                var citem = item as CityStateCounty;
                SelectCityStateCounty(citem);
            }
            else
            {
                var pitem = item as PerDiemDestinationRate;
                SelectDestinationRate(pitem);
            }
        }

        /// <summary>
        /// Writes the item into the next free slot, Favorites_Index + 1, stored as
        /// "CITY@STATE@County@DestinationID" with city and state upper-cased. The local index is
        /// read once, so each call fills at most one slot. With a count of 3 or toggleValue false,
        /// nothing is written, but the item is still removed from recents.
        /// </summary>
        private void StoreFavorites(CityStateCounty selectedItem, bool toggleValue)
        {
            int favorite_Index = Convert.ToInt32(Preferences.Get("Favorites_Index", 0));

            if (favorite_Index == 0 & toggleValue == true)
            {
                // A null DestinationID leaves an empty fourth field, so the stored string still
                // splits into the four parts GetFavorites indexes.
                Preferences.Set("Favorite1", selectedItem.City.ToUpper() +"@" +selectedItem.State.ToUpper() + "@" + selectedItem.County + "@" + selectedItem.DestinationID);
                Preferences.Set("Favorites_Index", 1);
            }
            if (favorite_Index == 1 & toggleValue == true)
            {
                Preferences.Set("Favorite2", selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() + "@" + selectedItem.County + "@" + selectedItem.DestinationID);
                Preferences.Set("Favorites_Index", 2);
            }
            if (favorite_Index == 2 & toggleValue == true)
            {
                Preferences.Set("Favorite3", selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() + "@" + selectedItem.County + "@" + selectedItem.DestinationID);
                Preferences.Set("Favorites_Index", 3);
            }
            RemoveRecent_Single(selectedItem);
        }

        /// <summary>
        /// Reads the three favorite slots, drops the empty ones and removes the exact key string,
        /// then rewrites the survivors into consecutive slots. The key must be built the way
        /// StoreFavorites built it: for example "AUSTIN@TX@Travis@123" for city Austin, state tx,
        /// county Travis and ID 123.
        /// </summary>
        private void RemoveFavorites(CityStateCounty selectedItem, bool toggleValue)
        {
            int favorite_Index = Convert.ToInt32(Preferences.Get("Favorites_Index", 0));
            List<string> favorites = new List<string>();


            favorites.Add(Preferences.Get("Favorite1", null)); //Get items into a temp array
            favorites.Add(Preferences.Get("Favorite2", null));
            favorites.Add(Preferences.Get("Favorite3", null));
            favorites.RemoveAll(string.IsNullOrWhiteSpace);
            // Only city and state are upper-cased, matching StoreFavorites; county is compared as
            // stored.
            string search_city = selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() + "@" + selectedItem.County;
            if (selectedItem.DestinationID != null)
            {
                search_city = search_city + "@" + selectedItem.DestinationID;
            } 
            int index = favorites.FindIndex(x => x!=null && x.Contains(search_city.ToUpper()));

            favorites.Remove(search_city);
            int itemPlace = 0;
            // Survivors are packed from slot 1. For example, favorites A, B, C with B removed
            // become Favorite1 = A and Favorite2 = C, and Favorite3 is removed.
            if (favorites.Count > 0)
            {
                //Now populate Favorites
                Preferences.Remove("Favorite1");
                Preferences.Remove("Favorite2");
                Preferences.Remove("Favorite3");
                foreach (var item in favorites)
                {
                    itemPlace++;
                    Preferences.Set("Favorite" + itemPlace, item);
                }
            }
            else
            {
                Preferences.Remove("Favorite1");
                Preferences.Set("Favorites_Index", favorite_Index--);
            }
            // The count actually kept is the number of survivors, which overrides the write in the
            // else branch just above.
            Preferences.Set("Favorites_Index", favorites.Count);
            GetFavorites();
            // The removed favorite goes back into recents, and the recents list is reloaded and
            // shown.
            StoreRecents(selectedItem);
            GetRecents();
            recentsList.IsVisible = true;
        }

        //Single removal
        private void RemoveRecent_Single(CityStateCounty selectedItem)
        {
            // The lookup key mirrors the StoreRecents format. A city spelled exactly "STANDARD
            // RATE" uses that text in place of a county, and otherwise the county is trimmed as
            // StoreRecents trims it.
            string search_city = selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() +"@";
            if (selectedItem.City == "STANDARD RATE")
            {
                search_city = search_city + "STANDARD RATE";
            } else
            {
                search_city = search_city + selectedItem.County.Trim();
            }
            if (selectedItem.DestinationID != null)
            {
                search_city = search_city + "@" + selectedItem.DestinationID;
            }
            int recent_Index = Convert.ToInt32(Preferences.Get("Recents_Index", 0));
            List<string> recents = new List<string>();
            // All five slots are read and the blanks dropped, so the list holds the stored entries
            // in slot order.
            recents.Add(Preferences.Get("Recent1", null)); //Get items into a temp array
            recents.Add(Preferences.Get("Recent2", null));
            recents.Add(Preferences.Get("Recent3", null));
            recents.Add(Preferences.Get("Recent4", null));
            recents.Add(Preferences.Get("Recent5", null));
            recents.RemoveAll(string.IsNullOrWhiteSpace);

            int index = recents.FindIndex(x => x != null && x.Contains(search_city.ToUpper()));
            // List.Remove matches the whole string exactly and removes only its first occurrence.
            recents.Remove(search_city);
            int itemPlace = 0;
            // Survivors are rewritten from Recent1 upward, with the same compaction as
            // RemoveFavorites. Recents_Index is then set to the survivor count, and the list is
            // rebuilt.
            if (recents.Count > 0)
            {
                //Now populate recents
                Preferences.Remove("Recent1");
                Preferences.Remove("Recent2");
                Preferences.Remove("Recent3");
                Preferences.Remove("Recent4");
                Preferences.Remove("Recent5");
                foreach (var item in recents)
                {
                    itemPlace++;
                    Preferences.Set("Recent"+ itemPlace, item);
                }
            }
            else
            {
                Preferences.Remove("Recent1");
                Preferences.Set("Recents_Index", recent_Index--);
            }
            Preferences.Set("Recents_Index", recents.Count);
            GetRecents();
        }

        /// <summary>
        /// Rebuilds favorite rows from slots 1 through Favorites_Index. Each slot is split on "@"
        /// into city, state, county and destination ID, so every slot up to the count must exist
        /// and hold four fields.
        /// </summary>
        private void GetFavorites()
        {
            int favorite_Index = Convert.ToInt32(Preferences.Get("Favorites_Index", 0));
            List<CityStateCounty> favorites = new List<CityStateCounty>();


            string favorite1 = Preferences.Get("Favorite1", null);
            if (favorite_Index >= 1)
            {
                var LocationSplit = favorite1.Split(new[] { "@" }, StringSplitOptions.None);
                CityStateCounty csc = new CityStateCounty();
                csc.City = LocationSplit[0];
                csc.State = LocationSplit[1];
                csc.County = LocationSplit[2];
                csc.CityState = LocationSplit[0] + ", " + LocationSplit[1];
                csc.DestinationID = LocationSplit[3];
                // A stored Standard Rate entry is upper-case, and here it is shown in mixed case
                // without a state suffix.
                if (csc.City.ToUpper() == "STANDARD RATE")
                {
                    csc.City = "Standard Rate";
                    csc.CityState = "Standard Rate";
                }
                favorites.Add(csc);
            }
            if (favorites != null & favorite_Index >= 2)
            {
                string f2 = Preferences.Get("Favorite2", null);
                var LocationSplit = f2.Split(new[] { "@" }, StringSplitOptions.None);
                CityStateCounty csc = new CityStateCounty();
                csc.City = LocationSplit[0];
                csc.State = LocationSplit[1];
                csc.County = LocationSplit[2];
                csc.CityState = LocationSplit[0] + ", " + LocationSplit[1];
                csc.DestinationID = LocationSplit[3];
                if (csc.City.ToUpper() == "STANDARD RATE")
                {
                    csc.City = "Standard Rate";
                    csc.CityState = "Standard Rate";
                }
                favorites.Add(csc);
            }
            if (favorites != null & favorite_Index >= 3)
            {
                string f3 = Preferences.Get("Favorite3", null);
                var LocationSplit = f3.Split(new[] { "@" }, StringSplitOptions.None);
                CityStateCounty csc = new CityStateCounty();
                csc.City = LocationSplit[0];
                csc.State = LocationSplit[1];
                csc.County = LocationSplit[2];
                csc.CityState = LocationSplit[0] + ", " + LocationSplit[1];
                csc.DestinationID = LocationSplit[3];
                if (csc.City.ToUpper() == "STANDARD RATE")
                {
                    csc.City = "Standard Rate";
                    csc.CityState = "Standard Rate";
                }
                favorites.Add(csc);
            }

            // Rows are de-duplicated on "City - State", keeping the first occurrence, so two
            // favorites in one city but different counties show once.
            List<CityStateCounty> removeDupesFavorites = new List<CityStateCounty>();
            if (favorites != null & favorites.Count > 0)
            {
                CityStateCounty dupe = new CityStateCounty();
                List<string> listOfStrings = new List<string>();
                favoritesHeader.IsVisible = true;
                foreach (CityStateCounty f in favorites)
                {
                    bool isDupe = false;

                    string s = f.City + " - " + f.State;
                    if (listOfStrings.Contains(s)) { isDupe = true; }
                    if (!isDupe) removeDupesFavorites.Add(f);
                    listOfStrings.Add(f.City + " - " + f.State);
                }
            }
            else
            {
                removeDupesFavorites = favorites;
                favoritesHeader.IsVisible = false;
            }
            favoritesList.ItemsSource = removeDupesFavorites; //A duplicate entry will crash, since US Pub 91 does not return a unique set of cities.  Must use only City and State to start with, and change to different list/format when you need to add the other fields.



            // Visibility follows the stored count, not the number of rows after de-duplication.
            if (Convert.ToInt32(Preferences.Get("Favorites_Index", 0)) <= 0)
            {
                favoritesList.IsVisible = false;
            }
            else
            {
                favoritesList.IsVisible = true;
            }
        }

        /// <summary>
        /// Appends a recent into slot Recents_Index + 1, up to five. When all five are full, the
        /// oldest is dropped. Apart from the Standard Rate case, duplicates are stored as given and
        /// only collapsed when GetRecents displays them.
        /// </summary>
        public void StoreRecents(CityStateCounty selectedItem)
        {
            //Will hold last 5 cities

            int recent_Index = Convert.ToInt32(Preferences.Get("Recents_Index", 0));
            List<string> recents = new List<string>();
            // The placeholder defaults only keep empty slots non-null for the StartsWith checks
            // below.
            recents.Add(Preferences.Get("Recent1", "r1")); //Get items into a temp array
            recents.Add(Preferences.Get("Recent2", "r2"));
            recents.Add(Preferences.Get("Recent3", "r3"));
            recents.Add(Preferences.Get("Recent4", "r4"));
            recents.Add(Preferences.Get("Recent5", "r5"));

            List<string> favorites = new List<string>();
            favorites.Add(Preferences.Get("Favorite1", "f1")); //Get items into a temp array
            favorites.Add(Preferences.Get("Favorite2", "f2"));
            favorites.Add(Preferences.Get("Favorite3", "f3"));

            //Don't want more than 1 Standard Rate entry in Recents or Favorites list.
            if (recents.Exists(e => e.StartsWith("STANDARD RATE", StringComparison.Ordinal)) && selectedItem.City.ToUpper() == "STANDARD RATE") { return; }
            if (favorites.Exists(e => e.StartsWith("STANDARD RATE", StringComparison.Ordinal)) && selectedItem.City.ToUpper() == "STANDARD RATE") { return; }

            // This trims the caller's object itself, so the county the caller holds changes too.
            selectedItem.County = selectedItem.County.Trim();
                    
            // The checks run one after another, but each compares the same local value read at the
            // start, so exactly one slot is written per call.
            if (recent_Index == 0)
            {
                Preferences.Set("Recent1", selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() + "@" + selectedItem.County + "@" + selectedItem.DestinationID);
                Preferences.Set("Recents_Index", 1);
            }
            if (recent_Index == 1)
            {
                Preferences.Set("Recent2", selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() + "@" + selectedItem.County + "@" + selectedItem.DestinationID);
                Preferences.Set("Recents_Index", 2);
            }
            if (recent_Index == 2)
            {
                Preferences.Set("Recent3", selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() + "@" + selectedItem.County + "@" + selectedItem.DestinationID);
                Preferences.Set("Recents_Index", 3);
            }
            if (recent_Index == 3)
            {
                Preferences.Set("Recent4", selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() + "@" + selectedItem.County + "@" + selectedItem.DestinationID);
                Preferences.Set("Recents_Index", 4);
            }
            if (recent_Index == 4)
            {
                Preferences.Set("Recent5", selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() + "@" + selectedItem.County + "@" + selectedItem.DestinationID);
                Preferences.Set("Recents_Index", 5);
            }
            // A full list slides down one slot. For example, A, B, C, D, E plus F becomes B, C, D,
            // E, F, and Recents_Index stays 5.
            if (recent_Index == 5)
            {
                string f2 = Preferences.Get("Recent2", null);
                Preferences.Set("Recent1", f2);
                string f3 = Preferences.Get("Recent3", null);
                Preferences.Set("Recent2", f3);
                string f4 = Preferences.Get("Recent4", null);
                Preferences.Set("Recent3", f4);
                string f5 = Preferences.Get("Recent5", null);
                Preferences.Set("Recent4", f5);
                Preferences.Set("Recent5", selectedItem.City.ToUpper() + "@" + selectedItem.State.ToUpper() + "@" + selectedItem.County + "@" + selectedItem.DestinationID);
            }
        }

        /// <summary>
        /// Builds the recent rows newest-first. For each slot up to Recents_Index it splits out the
        /// destination ID and state and reloads the destination through GetDestinationDetailByID,
        /// so the displayed names come from the repository rather than the stored text. The rows
        /// start in star mode.
        /// </summary>
        private void GetRecents()
        {
            var analyticsService = DependencyService.Get<PerDiem.Services.IAnalyticsService>();
            analyticsService.LogEvent("GetRecents_LoadRecents1");
            // Next time app loaded, grab list and populate.
            int recent_Index = Convert.ToInt32(Preferences.Get("Recents_Index", 0));
            List<CityStateCounty> recents = new List<CityStateCounty>();
            analyticsService.LogEvent("GetRecents_LoadRecents2");
            // The request is 160 units per stored entry, so three recents ask for 480.
            recentsList.HeightRequest = 80 * recent_Index + 80 * recent_Index;

            string recent1 = Preferences.Get("Recent1", null);

            if (recent_Index >= 1 & recent1 != null)
            {
                var LocationSplit = recent1.ToString().Split(new[] { "@" }, StringSplitOptions.None);
                CityStateCounty csc = new CityStateCounty();
                csc.City = LocationSplit[0];
                csc.State = LocationSplit[1];
                csc.County = LocationSplit[2];
                csc.DestinationID = LocationSplit[3];
                // Field 3 is the destination ID and field 1 the state. Both come from the stored
                // string for the lookup.
                PerDiemDestinationRate pd = App.PerDiemRepo.GetDestinationDetailByID(fYear, LocationSplit[3], LocationSplit[1]);
                CityStateCounty csc2 = new CityStateCounty() { City = pd.City, State = pd.State, County = pd.County, CityState = pd.CityState, DestinationID = pd.DestinationID, RecentStar = true, RecentDelete = false };

                recents.Add(csc2);
            }
            if (recents != null & recent_Index >= 2)
            {
                string r2 = Preferences.Get("Recent2", null);
                var LocationSplit = r2.Split(new[] { "@" }, StringSplitOptions.None);
                if (LocationSplit[0] == "Standard Rate") { LocationSplit[2] = "Standard Rate"; }
                CityStateCounty csc = new CityStateCounty();
                csc.City = LocationSplit[0];
                csc.State = LocationSplit[1];
                csc.County = LocationSplit[2];
                PerDiemDestinationRate pd = App.PerDiemRepo.GetDestinationDetailByID(fYear, LocationSplit[3], LocationSplit[1]);
                CityStateCounty csc2 = new CityStateCounty() { City = pd.City, State = pd.State, County = pd.County, CityState = pd.CityState, DestinationID = pd.DestinationID, RecentStar = true, RecentDelete = false };
                recents.Add(csc2);
            }
            if (recents != null & recent_Index >= 3)
            {
                string r2 = Preferences.Get("Recent3", null);
                var LocationSplit = r2.Split(new[] { "@" }, StringSplitOptions.None);
                CityStateCounty csc = new CityStateCounty();
                csc.City = LocationSplit[0];
                csc.State = LocationSplit[1];
                csc.County = LocationSplit[2];
                PerDiemDestinationRate pd = App.PerDiemRepo.GetDestinationDetailByID(fYear, LocationSplit[3], LocationSplit[1]);
                CityStateCounty csc2 = new CityStateCounty() { City = pd.City, State = pd.State, County = pd.County, CityState = pd.CityState, DestinationID = pd.DestinationID, RecentStar = true, RecentDelete = false };
                recents.Add(csc2);
            }
            if (recents != null & recent_Index >= 4)
            {
                string r2 = Preferences.Get("Recent4", null);
                var LocationSplit = r2.Split(new[] { "@" }, StringSplitOptions.None);
                CityStateCounty csc = new CityStateCounty();
                csc.City = LocationSplit[0];
                csc.State = LocationSplit[1];
                csc.County = LocationSplit[2];
                PerDiemDestinationRate pd = App.PerDiemRepo.GetDestinationDetailByID(fYear, LocationSplit[3], LocationSplit[1]);
                CityStateCounty csc2 = new CityStateCounty() { City = pd.City, State = pd.State, County = pd.County, CityState = pd.CityState, DestinationID = pd.DestinationID, RecentStar = true, RecentDelete = false };
                recents.Add(csc2);
            }
            if (recents != null & recent_Index == 5)
            {
                string r2 = Preferences.Get("Recent5", null);
                var LocationSplit = r2.Split(new[] { "@" }, StringSplitOptions.None);
                CityStateCounty csc = new CityStateCounty();
                csc.City = LocationSplit[0];
                csc.State = LocationSplit[1];
                csc.County = LocationSplit[2];
                PerDiemDestinationRate pd = App.PerDiemRepo.GetDestinationDetailByID(fYear, LocationSplit[3], LocationSplit[1]);
                CityStateCounty csc2 = new CityStateCounty() { City = pd.City, State = pd.State, County = pd.County, CityState = pd.CityState, DestinationID = pd.DestinationID, RecentStar = true, RecentDelete = false };
                recents.Add(csc2);
            }
            // Slots fill oldest to newest, so reversing puts the last-stored place, in Recent5 or
            // the highest used slot, at the top.
            if (recents != null) recents.Reverse();

            analyticsService.LogEvent("GetRecents_LoadRecents3");
            // De-duplication on "City - State" keeps the first row after the reversal, so the
            // newest of any repeated place is the one shown.
            List<CityStateCounty> removeDupesFavorites = new List<CityStateCounty>();
            if (recents != null && recents.Count > 0)
            {
                CityStateCounty dupe = new CityStateCounty();
                List<string> listOfStrings = new List<string>();
                recentsHeader.IsVisible = true;
                foreach (CityStateCounty f in recents)
                {
                    bool isDupe = false;
                    string s = f.City + " - " + f.State;
                    if (listOfStrings.Contains(s)) { isDupe = true; }
                    if (!isDupe) removeDupesFavorites.Add(f);
                    listOfStrings.Add(f.City + " - " + f.State);
                }
            }
            else
            {
                removeDupesFavorites = recents;
                recentsHeader.IsVisible = false;
            }
            recentsList.ItemsSource = removeDupesFavorites;

            analyticsService.LogEvent("GetRecents_LoadRecents4");
            // Visibility follows the stored count rather than the de-duplicated row count.
            if (Convert.ToInt32(Preferences.Get("Recents_Index", 0)) <= 0)
            {
                recentsList.IsVisible = false;

            }
            else
            {
                recentsList.IsVisible = true;
            }
        }

        /// <summary>
        /// Fills the current-location button and loads the stored lists each time the page is
        /// shown, including when the user returns to it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var analyticsService = DependencyService.Get<PerDiem.Services.IAnalyticsService>();
            analyticsService.LogEvent("OnAppearing_Enter");


            // The button shows InitialLocation when its City is set and SearchLocation otherwise.
            // When both city and state are empty or null, the text collapses to ", " and is
            // cleared.
            if(App.InitialLocation.City == null)
            {
                currentButton.Text = App.SearchLocation.City + ", " + App.SearchLocation.State;
                if (currentButton.Text == ", ")
                {
                    currentButton.Text = "";
                }

            }
            else
            {
                currentButton.Text = App.InitialLocation.City + ", " + App.InitialLocation.State;

                if (currentButton.Text == ", ")
                {
                    currentButton.Text = "";
                }
            }
            int recent_Index = Preferences.Get("Recents_Index", 0);
            int favorites_Index = Preferences.Get("Favorites_Index", 0);

            analyticsService.LogEvent("OnAppearing_BeforeGetRecents");
            // The lists are rebuilt only when something is stored. Loading either one hides the
            // results list, so the page opens on recents and favorites.
            if (recent_Index != 0)
            {
                GetRecents();
                destinationList.IsVisible = false;
            }
            else
            {
                recentsList.IsVisible = false;
                recentsHeader.IsVisible = false;
            }

            if (favorites_Index != 0)
            {
                GetFavorites();
                destinationList.IsVisible = false;
            }
            else
            {
                favoritesList.IsVisible = false;
            }

        }
    }
}
