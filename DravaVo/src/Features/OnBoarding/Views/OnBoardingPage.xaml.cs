/*
 * Drives a start page that shows a map and a bottom sheet listing stores near the user's position,
 * or near fixed fallback coordinates when no position is available. The constructor reads the XAML
 * view model, subscribes to app resume, and starts Initialize. Initialize loads the pin logos,
 * resolves a location and builds the map. Collection and layout change handlers then resize the
 * list, recentre the map, snap the sheet down and redraw one pin per store. Pan gestures drag the
 * sheet, and on release it snaps to the nearer of two lock heights. Tapping a pin scrolls the list
 * to that pin's store.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EventBus;
using EventBus.Interfaces;
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.UI.Forms;
using Mapsui.Utilities;
using Mapsui.Widgets.ScaleBar;
using DravaVo.Base;
using DravaVo.Base.Views;
using DravaVo.Features.OnBoarding.ViewModels;
using DravaVo.Features.Push;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.StoreInfo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extensions.Svg;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;
using Easing = Xamarin.Forms.Easing;
using Location = Xamarin.Essentials.Location;
using Point = Mapsui.Geometries.Point;

namespace DravaVo.Features.OnBoarding.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingPage : BaseContentPage
    {
        /// <summary>
        /// Position used for centring the map; set by SetLocation, OnLocationIconTapped and
        /// OnResume, and overwritten from the view model whenever the collection view changes.
        /// </summary>
        Location _location;
        Location _defaultLocation;
        private bool swipeUp { set; get; }
        /// <summary>
        /// y holds the sheet's translation at pan start or after the last snap, and totalY holds
        /// the last non-zero vertical pan offset, so both survive between gesture events.
        /// </summary>
        double x, y, totalY;
        OnBoardingPageViewModel viewModel;
        /// <summary>
        /// Height of one store row in the list, set to 120 in Initialize; it sizes the collapsed
        /// sheet, the list footer and the lower lock level.
        /// </summary>
        double CollectionViewElementHeight;

        public bool IsOnboarding { set; get; }
        public OnBoardingPage() : this(false)
        {
        }

        /// <summary>
        /// Page setup stops early when the XAML did not provide an OnBoardingPageViewModel, so in
        /// that case there is no resume subscription and no map.
        /// </summary>
        public OnBoardingPage(bool isOnboarding)
        {
            var tag = $"{this}.ctor";
            try
            {
                Console.WriteLine("ctor "+ Environment.CurrentManagedThreadId);
                IsOnboarding = isOnboarding;
                InitializeComponent();
                // BindingContext can only be read after InitializeComponent, which builds the page
                // from XAML.
                viewModel = BindingContext as OnBoardingPageViewModel;
                if (viewModel == null)
                {
                    Track.Warning(tag, "ViewModel is null");
                    return;
                }
                // The subscription handle is kept so OnDisappearing can remove it.
                ResumeSub = MessageBus.Instance.Subscribe<AppLifecycleEventResume>(OnResume);
                // Initialize is async void, so the constructor returns before location and map
                // setup finish, and its errors are logged inside Initialize.
                Initialize();
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private async void Initialize()
        {
            var tag = $"{this}.Initialize";
            try
            {
                // Fallback coordinates used whenever no device location can be obtained.
                _defaultLocation = new Location(51.2368126, 6.7204828);
                CollectionViewElementHeight = 120;

                // Logos are read once as embedded resources and held as byte arrays, so SetPins
                // can reuse them for every pin.
                var assembly = GetType().GetTypeInfo().Assembly;
                IconReal = assembly.GetManifestResourceStream("DravaVo.Features.OnBoarding.Images.renbetro_Logo_final_map.png").ToBytes();
                IconMarkthalleKrefeld = assembly.GetManifestResourceStream("DravaVo.Features.OnBoarding.Images.markthalle_krefeld_logo.png").ToBytes();
                IconMarkthalleBraunschweig = assembly.GetManifestResourceStream("DravaVo.Features.OnBoarding.Images.markthalle_braunschweig_logo.png").ToBytes();

                // Awaited so that _location is set, to the device or fallback position, before
                // InitializeMap centres the map on it.
                await SetLocation();

                InitializeMap();

            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }


        /// <summary>
        /// Logs the list source, reports the screen view to analytics and announces that startup
        /// has reached this page.
        /// </summary>
        public void OnAppearing(object sender, EventArgs e)
        {
            var tag = $"{this}.OnAppearing";
            try
            {

                Track.Info(tag,StoresCollectionView.ItemsSource.ToString());
                TortaRex.Analytics.Instance.OnScreenView(GetType().Name);
                MessageBus.Instance.Publish(new AppLifecycleEventStartupComplete("onboarding"));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
        protected override void OnDisappearing()
        {
            var tag = $"{this}.";
            try
            {
                base.OnDisappearing();
                TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name);
                // Removes the resume subscription taken in the constructor, so OnResume stops
                // running once the page has disappeared.
                MessageBus.Instance.UnSubscribe<AppLifecycleEventResume>(ResumeSub);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Called if a property of the mapview instance is changed 
        /// so that the mapview is displayed over the entire screen when the page is displayed.
        /// (To prevent the mapview from being displayed only one third when the page is opened for the first time)
        /// </summary>
        public void OnMapsuiPropertyChanged(object sender, EventArgs e)
        {
            var tag = $"{this}.OnMapsuiPropertyChanged";
            try
            {
                if (relLayout.Height > 0)
                {
                    MyMapView.HeightRequest = relLayout.Height;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Reacts to collection view property changes by resizing the list, scrolling it to the
        /// first store and, when the items source is replaced, recentring the map and collapsing
        /// the sheet.
        /// </summary>
        public void OnCollectionViewPropertyChanged(object sender, EventArgs e)
        {
            var tag = $"{this}.OnCollectionViewPropertyChanged";
            try
            {
                Console.WriteLine(BindingContext);
                if (relLayout.Height > 0)
                {
                    SetCollectionViewHeight();
                }
                // Stores.Count() > 0 guards First() inside the dispatched lambda against an empty
                // list.
                if (viewModel != null && StoresCollectionView != null && viewModel.Stores.Count() > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        StoresCollectionView.ScrollTo(viewModel?.Stores.First(), position: ScrollToPosition.Start, animate: true);
                    });
                }
                _location = viewModel?.CurrentLocation;

                // The EventArgs are cast to PropertyChangedEventArgs; any other type throws and
                // the catch logs it.
                if (((PropertyChangedEventArgs)e).PropertyName.Equals("ItemsSource"))
                {
                    if (_location != null && viewModel.Stores.Count > 0)
                    {
                        // Calls the method to navigate to our current position whenever the values of the collection view change
                        NavigateToMyLocation();
                        // MoveBottomSheetToGround runs on a separate task, which is why it sends
                        // its UI work back to the main thread.
                        Task t = new Task(() =>
                        {
                            // Calls the method to move the collection view to its original position whenever the values of the collection view change
                            MoveBottomSheetToGround();
                        });
                        t.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void SetCollectionViewHeight()
        {
            var tag = $"{this}.SetCollectionViewHeight";
            try
            {
                // The list fills the layout height minus the sheet header and separator; for
                // example 700 − 40 − 2 gives 658.
                StoresCollectionView.HeightRequest = relLayout.Height - bottomSheetHeader.Height - bottomSheetSeparator.Height;

                Device.BeginInvokeOnMainThread(() =>
                {
                   // Footer height is the list's visible height minus one row, so even the last
                   // store can be scrolled to the start position; it reads
                   // StoresCollectionView.Height after the new HeightRequest was set.
                   CollectionViewFooter.HeightRequest = StoresCollectionView.Height - CollectionViewElementHeight;
                });
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
        /// <summary>
        /// Collapses the sheet so that only header, separator and one store row remain visible,
        /// then refreshes the map pins.
        /// </summary>
        private void MoveBottomSheetToGround()
        {
            var tag = $"{this}.MoveBottomSheetToGround";
            try
            {
                // Only acts when the list actually has items, counted through the non-generic
                // ItemsSource.
                if (StoresCollectionView != null && StoresCollectionView.ItemsSource != null && StoresCollectionView.ItemsSource.Cast<object>().Count() > 0)
                {
                        Device.BeginInvokeOnMainThread(() => {
                              // The target offset is negative because the sheet moves upward; with
                              // a 40 header and 2 separator it rises by 120 + 40 + 2 = 162.
                              bottomSheet.TranslateTo(bottomSheet.TranslationX, -CollectionViewElementHeight - bottomSheetHeader.Height - bottomSheetSeparator.Height, 250, easing: Easing.SpringIn);
                        });
                    // disables navigate to me button
                    MessageBus.Instance.Publish(new BottomSheetPositionChangedEvent(false,true));
                    // remove old pins and set new ones
                    SetPins();
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #region location and mapsui
        /// <summary>
        /// Requests the location if the consent is valid and loads the stores near it,
        /// otherwise loads the stores near the default location
        /// </summary>
        /// <returns>Always returns false</returns>
        public async Task<bool> SetLocation()
        {
            var tag = $"{this}.SetLocation";
            try
            {
                // The location is only requested while the stored consent is valid; otherwise
                // _location keeps its previous value, which is null on first start.
                if (ServiceManager.Instance.IsLocationConsentValid())
                {
                    _location = await viewModel.RequestLocation();
                };

                if (_location != null)
                {
                    viewModel.GetStoresNearMe();
                }
                else
                {
                    Track.Warning(tag, "GPS data could not be received");
                    // The fallback position is stored in _location as well, so the map later
                    // centres on the same point the 50-radius search used.
                    _location = _defaultLocation;
                    viewModel.GetStoresViaLocation(_defaultLocation, radius: 50);
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
            return false;
        }

        /// <summary>
        /// Builds the map on the main thread in Web Mercator (EPSG:3857) with an OpenStreetMap tile
        /// layer, a bottom-left scale bar and rotation locked.
        /// </summary>
        public void InitializeMap()
        {
            var tag = $"{this}.InitializeMap";
            try
            {
                Device.BeginInvokeOnMainThread(() => {
                    var map = new Mapsui.Map
                    {
                        CRS = "EPSG:3857",
                        Transformation = new MinimalTransformation(),
                    };
                    var TileLayer = OpenStreetMap.CreateTileLayer();
                    map.RotationLock = true;
                    map.Layers.Add(TileLayer);

                    //Import scalebar
                    map.Widgets.Add(new ScaleBarWidget(map) { TextAlignment = Mapsui.Widgets.Alignment.Center, HorizontalAlignment = Mapsui.Widgets.HorizontalAlignment.Left, VerticalAlignment = Mapsui.Widgets.VerticalAlignment.Bottom });

                    MyMapView.Map = map;
                    // The built-in location, north and zoom buttons are hidden, while the
                    // my-location layer stays on so NavigateToMyLocation can update it.
                    MyMapView.MyLocationEnabled = true;
                    MyMapView.IsMyLocationButtonVisible = false;
                    MyMapView.IsNorthingButtonVisible = false;
                    MyMapView.IsZoomButtonVisible = false;

                    // Navigates to our location
                    NavigateToMyLocation();
                });
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Moves the MapView component to our current location and adds a pin
        /// </summary>
        public void NavigateToMyLocation()
        {
            var tag = $"{this}.NavigateToMyLocation";
            try
            {
                //              sets a pin at our current location
                Point _position = SphericalMercator.FromLonLat(_location.Longitude, _location.Latitude);
                // Position takes latitude first, while SphericalMercator.FromLonLat above takes
                // longitude first; a null _location throws here and is only logged.
                MyMapView.MyLocationLayer.UpdateMyLocation(new Position(_location.Latitude, _location.Longitude), true);
                // OnNavigated removes itself after one call, so each navigation adds exactly one
                // one-shot handler.
                MyMapView.Navigator.Navigated += OnNavigated;
                // Zooms to the thirteenth entry of the map's resolution list, centred on the
                // projected point.
                MyMapView.Navigator.NavigateTo(_position, MyMapView.Map.Resolutions[12]);
                // The loading dialog is hidden here and again in OnNavigated, so it closes even if
                // the navigated event is not raised.
                Device.BeginInvokeOnMainThread(LoadingDialog.HideDialog);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        private void OnNavigated(object sender, ChangeType e)
        {
            var tag = $"{this}.OnNavigated";
            try
            {
                Track.WriteDebug(tag, "called");
                // Unhooking here keeps later map moves from running this handler.
                MyMapView.Navigator.Navigated -= OnNavigated;
                Device.BeginInvokeOnMainThread(LoadingDialog.HideDialog);
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
        #endregion
        #region touch events
        /// <summary>
        /// Drags the bottom sheet with the finger and, on release, snaps it to the nearest lock
        /// height from GetClosestLockState.
        /// </summary>
        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            var tag = $"{this}.OnPanUpdated";
            try
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        // Store the current position
                        y = bottomSheet.TranslationY;
                        break;
                    case GestureStatus.Running:
                        // Update the translation
                        if (e.TotalY != 0) { 
                            totalY = e.TotalY;
                            swipeUp = isSwipeUp(e);
                        }
                        double newY;
                        // animation has different behavior on android and ios
                        if (Device.RuntimePlatform == "iOS")
                        {
                            // On iOS the offset is added to the start position y, because TotalY
                            // is cumulative from the start of the pan; the sheet can rise no
                            // higher than the page height.
                            newY = Math.Max(y + totalY, -Math.Abs(Height));
                        }
                        else
                        {
                            // On other platforms the offset is added to the current translation
                            // instead.
                            newY = Math.Max( bottomSheet.TranslationY + totalY, -Math.Abs(Height));

                        }
                        bottomSheet.TranslateTo(bottomSheet.TranslationX, newY, 20);
                        break;
                    case GestureStatus.Completed:
                        // Store the translation applied during the pan
                        y = bottomSheet.TranslationY;
                        Easing easing = Easing.SpringOut;
                        // Upward swipes ease with SpringIn, all other releases with SpringOut.
                        if (swipeUp)
                        {
                            easing = Easing.SpringIn;
                        }
                        // needed for navigation to happen
                        double endPosition;
                        // animation has different behavior on android and ios
                        if (Device.RuntimePlatform == "Android") {
                            // On Android the snap uses the start position plus the last offset;
                            // Math.Max(-1000, ...) keeps the result between -1000 and 0, so a lock
                            // state of 1500 ends at -1000.
                            endPosition = Math.Max(Math.Min(0, -1000), -Math.Abs(GetClosestLockState(totalY + y)));
                        } 
                        else {
                            // Elsewhere y already holds the sheet's current translation, since it
                            // was just read from bottomSheet.TranslationY.
                            endPosition = Math.Max(Math.Min(0, -1000), -Math.Abs(GetClosestLockState(y)));
                        }
                        bottomSheet.TranslateTo(bottomSheet.TranslationX, endPosition, 250, easing: easing);
                        // Stores the target rather than the live translation, because the
                        // animation is still running.
                        y = endPosition;
                        break;

                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }

        }
        /// <summary>
        /// Negative TotalY means the finger moved up the screen.
        /// </summary>
        public bool isSwipeUp(PanUpdatedEventArgs e)
        {
            var tag = $"{this}.isSwipeUp";
            try
            {
                if (e.TotalY < 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
            return false;
        }

        /// <summary>
        /// Returns the lock height whose share of the page height lies nearest to |TranslationY| /
        /// layout height; it also scrolls the list and publishes whether the sheet is expanded.
        /// </summary>
        public double GetClosestLockState(double TranslationY)
        {
            var tag = $"{this}.GetClosestLockState";
            try
            {
                /// Prepare an array with all translationYs to check
                double[] heightLevels = new double[] {
                  (CollectionViewElementHeight + bottomSheetHeader.Height + bottomSheetSeparator.Height) / Height,
                   (relLayout.Height) / Height,
                  };
                // Example with Height 800, layout 700, header 40, separator 2: levels are 162/800
                // ≈ 0.20 and 700/800 = 0.875; a translation of −500 gives 0.714, which is nearer
                // to 0.875, so the result is 700.
                double percentageTranslationY = Math.Abs(TranslationY) / relLayout.Height;
                /// determines the closest Lock state for the sheet, sets it back if it was too high up and the user has lifted it a bit
                // a large number to set
                double difference = 10000;
                // the index of the closest value
                int closestPointIndex = 0;
                // find the closest lock state
                for (int i = 0; i < heightLevels.Length; i++)
                {
                    double temp = Math.Abs(heightLevels[i] - percentageTranslationY);
                    // Strict less-than means a tie keeps the lower index, which is the collapsed
                    // state.
                    if (temp < difference)
                    {
                        difference = temp;
                        closestPointIndex = i;
                    }
                }
                // set it back to that match
                double result = heightLevels[closestPointIndex] * Height;

                // When snapping to the collapsed state, the list is scrolled back to its first
                // store so that row is the one visible.
                if (closestPointIndex == 0 && viewModel?.Stores.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        StoresCollectionView.ScrollTo(viewModel?.Stores.First(), position: ScrollToPosition.Start, animate: true);
                    });
                }
                // The first flag is true only when the sheet snapped to the expanded level.
                MessageBus.Instance.Publish( new BottomSheetPositionChangedEvent(closestPointIndex != 0, true));
                return result;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
                // Returning 0 makes OnPanUpdated move the sheet to translation 0.
                return 0;
            }

        }
        #endregion

        #region onclicks
        /// <summary>
        /// Unlike SetLocation, this asks for the location without checking consent; without a
        /// position it falls back to a 50-radius search around the default coordinates.
        /// </summary>
        public async void OnLocationIconTapped(object sender, System.EventArgs e)
        {
            var tag = $"{this}.OnLocationIconTapped";
            try
            {
                _location = await viewModel.RequestLocation();

                if (_location != null)
                {
                    viewModel.GetStoresNearMe();
                }
                else
                {
                    Track.Warning(tag, "GPS data could not be received");
                    _location = _defaultLocation;
                    viewModel.GetStoresViaLocation(_defaultLocation, radius: 50);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public void OnSearchIconTapped(object sender, System.EventArgs e)
        {
            var tag = $"{this}.OnSearchIconTapped";

            try
            {
                if (searchBar.IsVisible == false)
                {
                    // The bar is made visible before fading in, so the fade can be seen; it is
                    // enabled and focused right away.
                    searchBar.IsVisible = true;
                    // fade bar in
                    FadeSearchbar(1);
                    searchBar.IsEnabled = true;
                    // set focus on the bar
                    searchBar.Focus();
                }
                else
                {
                    // Disabled before fading out so it takes no input during the fade;
                    // FadeSearchbar hides it once the fade ends.
                    searchBar.IsEnabled = false;
                    FadeSearchbar(0);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Called without await, so the fade runs while the caller carries on.
        /// </summary>
        private async void FadeSearchbar(int opacity)
        {
            var tag = $"{this}.FadeSearchbar";
            try
            {
                // Hiding only after this await keeps a fade-out visible until it finishes.
                await searchBar.FadeTo(opacity, 500, easing: Easing.SpringIn);
                if (opacity == 0)
                {
                    // disables collision area of the searchbar
                    searchBar.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }

        }
        #endregion
        #region pins
        /// <summary>
        /// Deletes existing pins from the map component and creates new pins for all stores from the server data, using the matching logo as pin icon
        /// </summary>
        private void SetPins()
        {
            var tag = $"{this}.SetPins";
            try
            {
                //delete old pins
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (MyMapView.Pins.Count > 0)
                    {
                        MyMapView.Pins.Clear();
                    }
                });
                // The loop index is written into each pin's Address, and OnPinClicked uses it to
                // find the matching store.
                int indexStore = 0;
                // Pin objects are built on a background task, and each one is added on the main
                // thread; the clearing step above is also queued there ahead of these additions.
                Task.Run(() =>
                {
                    // Declared outside the loop, so a Markthalle store whose name has neither city
                    // keeps the previous store's icon, or null when it comes first.
                    byte[] markthalleIcon = null;
                    foreach (Store store in viewModel.Stores)
                    {
                        if (store.MarktIndicator.Contains("Markthalle"))
                        {
                            // Getting associated Markthalle Icon
                            if (store.Name.Contains("Krefeld"))
                            {
                                markthalleIcon = IconMarkthalleKrefeld;
                            }
                            else if (store.Name.Contains("Braunschweig"))
                            {
                                markthalleIcon = IconMarkthalleBraunschweig;
                            }
                        }
                        else
                        {
                            markthalleIcon = IconReal;
                        }
                        // Coordinates are stored as strings and parsed with the invariant culture,
                        // so a dot is always the decimal separator whatever the device locale.
                        Pin pin = new Pin(MyMapView)
                        {
                            Label = "",
                            Address = indexStore.ToString(),
                            Position = new Position(double.Parse(store.Latitude, System.Globalization.CultureInfo.InvariantCulture), double.Parse(store.Longitude, System.Globalization.CultureInfo.InvariantCulture)),
                            Type = PinType.Icon,
                            Color = new Color(255, 0, 0),
                            Transparency = 0.0f,
                            Scale = 0.1f,
                            Icon = markthalleIcon

                        };
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MyMapView.Pins.Add(pin);
                        });
                        indexStore += 1;
                    }
                });
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Moves the collctionView to the selected map pin store (by index)
        /// </summary>
        private void OnPinClicked(object sender, PinClickedEventArgs e)
        {
            var tag = $"{this}.OnPinClicked";
            try
            {
                //if pin is null then mylocationlayer was clicked so nothing to do
                if (e.Pin != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Relies on Stores still having the same order it had when SetPins
                        // numbered the pins.
                        StoresCollectionView.ScrollTo(viewModel.Stores[Convert.ToInt32(e.Pin.Address)], position: ScrollToPosition.Start, animate: true);
                    });
                }
                //if pin was tapped NOT move screen back to standard position
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
        #endregion


        /// <summary>
        /// Handles app resume like a location icon tap: it requests a fresh location and reloads
        /// stores, falling back to the default coordinates.
        /// </summary>
        private async void OnResume(AppLifecycleEventStart e)
        {
            var tag = $"{this}.OnResume";
            try
            {
                _location = await viewModel.RequestLocation();

                if (_location != null)
                {
                    viewModel.GetStoresNearMe();
                }
                else
                {
                    Track.Warning(tag, "GPS data could not be received");
                    _location = _defaultLocation;
                    viewModel.GetStoresViaLocation(_defaultLocation, radius: 50);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// PNG bytes loaded once in Initialize and used as pin icons: the general logo and the two
        /// Markthalle logos picked by store name.
        /// </summary>
        private byte[] IconReal;
        private byte[] IconMarkthalleKrefeld;
        private byte[] IconMarkthalleBraunschweig;
        /// <summary>
        /// Kept from the constructor's Subscribe call so OnDisappearing can unsubscribe it.
        /// </summary>
        ISubscription<AppLifecycleEventResume> ResumeSub;

    }
}
