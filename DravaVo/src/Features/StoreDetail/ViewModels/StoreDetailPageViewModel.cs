/*
 * Backs the store detail screen. On construction it reads the current store and its info from the
 * Gateway singleton, rewrites this week's opening-hour strings from the store's special opening
 * hours, picks a header image and builds the service lists. Whether the store counts as a
 * Markthalle is decided by its name, and that choice switches both the source of the service lists
 * (fixed per-location text or the store info feed) and which list each tapped tile opens. Commands
 * bound from the view open the phone dialer or clipboard, the map app, the onboarding page, a
 * services page, and an overlay with opening hours or gas prices. Each command action catches its
 * own exceptions and reports them through Track.Exception, with a tag naming the method.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TortaRex;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Features.OnBoarding.Views;
using DravaVo.Features.StoreDetail.Models;
using DravaVo.Features.StoreDetail.Views;
using VelvaRia;
using VelvaRia.StoreInfo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DravaVo.Features.StoreDetail.ViewModels
{
    public partial class StoreDetailPageViewModel : ViewModelBase
    {
        #region Field

        Store _myStore;
        StoreInformation _myStoreInfo;
        public ImageSource _headerImage;
        double _fontsize;
        bool _showOverlay;
        bool _showOpeningHoursFrame;
        bool _showGasPricesFrame;
        StoreInformationServices _services;
        bool _foodServicesAvailable;
        bool _otherServicesAvailable;
        bool _foodPartnersAvailable;
        bool _otherPartnersAvailable;
        bool _markthalleInStoreAvailable;
        bool _markthalleServicesAndStoresAvailable;
        bool _markthalleForFamiliesAvailable;
        bool _isPetrolstationAvailable;
        bool _currentStoreIsMarkthalle;
        Color _myStoreBackgroundColor;

        #endregion
        #region Property

        public Store MyStore
        {
            get { return _myStore; }
            set { SetProperty(ref _myStore, value); }
        }

        /// <summary>
        /// May be null. InitializeServices checks it before reading the petrol station, while the
        /// background fill reads Gateway.Instance.MyStoreInfo directly.
        /// </summary>
        public StoreInformation MyStoreInfo
        {
            get { return _myStoreInfo; }
            set { SetProperty(ref _myStoreInfo, value); }
        }

        public ImageSource HeaderImage
        {
            get => _headerImage;
            set
            {
                SetProperty(ref _headerImage, value);
            }
        }

        public double Fontsize
        {
            get { return _fontsize; }
            set { SetProperty(ref _fontsize, value); }
        }

        /// <summary>
        /// Set once in Initialize to the English name of today's weekday from DayOfWeek.ToString,
        /// for example "Monday". Being a plain auto-property, it raises no change notification, so
        /// later assignments would not reach bindings.
        /// </summary>
        public string CurrentDayString { get; set; }

        /// <summary>
        /// Computed on every read as a case-sensitive substring test for "Markthalle" on
        /// MyStore.NameLabel. A null MyStore gives false.
        /// </summary>
        public bool IsMarkthalle
        {
            get
            {
                if (MyStore != null && MyStore.NameLabel.Contains("Markthalle"))
                    return true;

                return false;
            }
        }

        public bool ShowOverlay
        {
            get { return _showOverlay; }
            set { SetProperty(ref _showOverlay, value); }
        }

        public bool ShowOpeningHoursFrame
        {
            get { return _showOpeningHoursFrame; }
            set { SetProperty(ref _showOpeningHoursFrame, value); }
        }

        public bool ShowGasPricesFrame
        {
            get { return _showGasPricesFrame; }
            set { SetProperty(ref _showGasPricesFrame, value); }
        }

        /// <summary>
        /// The same instance is kept while its lists are filled, so those additions raise no change
        /// notification for Services. Only the *Available flags below are raised once the filling
        /// is done.
        /// </summary>
        public StoreInformationServices Services
        {
            get { return _services; }
            set { SetProperty(ref _services, value); }
        }

        /// <summary>
        /// True when the matching list in Services has at least one entry. For the four
        /// non-Markthalle flags this is set only after the background fill finishes, so they read
        /// false right after construction.
        /// </summary>
        public bool FoodServicesAvailable
        {
            get { return _foodServicesAvailable; }
            set { SetProperty(ref _foodServicesAvailable, value); }
        }

        public bool OtherServicesAvailable
        {
            get { return _otherServicesAvailable; }
            set { SetProperty(ref _otherServicesAvailable, value); }
        }

        public bool FoodPartnersAvailable
        {
            get { return _foodPartnersAvailable; }
            set { SetProperty(ref _foodPartnersAvailable, value); }
        }

        public bool OtherPartnersAvailable
        {
            get { return _otherPartnersAvailable; }
            set { SetProperty(ref _otherPartnersAvailable, value); }
        }

        public bool MarkthalleInStoreAvailable
        {
            get { return _markthalleInStoreAvailable; }
            set { SetProperty(ref _markthalleInStoreAvailable, value); }
        }

        public bool MarkthalleServicesAndStoresAvailable
        {
            get { return _markthalleServicesAndStoresAvailable; }
            set { SetProperty(ref _markthalleServicesAndStoresAvailable, value); }
        }

        public bool MarkthalleForFamiliesAvailable
        {
            get { return _markthalleForFamiliesAvailable; }
            set { SetProperty(ref _markthalleForFamiliesAvailable, value); }
        }

        /// <summary>
        /// True only when store info exists and its petrol station lists at least one fuel.
        /// </summary>
        public bool IsPetrolstationAvailable
        {
            get { return _isPetrolstationAvailable; }
            set { SetProperty(ref _isPetrolstationAvailable, value); }
        }

        public bool CurrentStoreIsMarkthalle
        {
            get { return _currentStoreIsMarkthalle; }
            set { SetProperty(ref _currentStoreIsMarkthalle, value); }
        }

        public Color MyStoreBackgroundColor
        {
            get { return _myStoreBackgroundColor; }
            set { SetProperty(ref _myStoreBackgroundColor, value); }
        }

        #endregion

        /// <summary>
        /// All loading happens synchronously here, except the non-Markthalle service lists, which
        /// are filled on a background task.
        /// </summary>
        public StoreDetailPageViewModel()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize the viewmodel.
        /// </summary>
        private void Initialize()
        {
            var tag = ToString() + ".Initialize";
            try
            {
                SetFontSizesForSmallDevices();
                CurrentDayString = DateTime.Now.DayOfWeek.ToString();

                // Both must be assigned before the steps below, since the special opening hours,
                // IsMarkthalle and InitializeServices all read them.
                MyStore = Gateway.Instance.MyStore;
                MyStoreInfo = Gateway.Instance.MyStoreInfo;
                // Rewrites strings in MyStore.OpeningDays in place, so it must run after MyStore
                // is assigned.
                SetCurrentWeekSpecialOpeningHours();

                // Nothing stores IsMarkthalle, so assigning MyStore does not announce it. The
                // change is raised by hand here once MyStore is known.
                RaisePropertyChanged(nameof(IsMarkthalle));
                if (IsMarkthalle)
                    HeaderImage = ImageSource.FromFile("markthalle_header.png");
                else
                    HeaderImage = ImageSource.FromFile("headermarktdetails.png");

                // Must follow the MyStore assignment because it reads IsMarkthalle and
                // MyStore.Location.
                InitializeServices();

                CallStoreCommand = new Command(CallStoreAction);
                NavigateToStoreCommand = new Command(NavigateToStoreAction);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Takes one of two paths. For a Markthalle, the lists come from the location constructor
        /// and the three Markthalle flags are set at once. Otherwise an empty instance is published
        /// first and then filled on a thread-pool task from Gateway.Instance.MyStoreInfo, so the
        /// four other flags change only after this method has returned. The petrol flag is set
        /// synchronously on both paths.
        /// </summary>
        private void InitializeServices()
        {
            var tag = ToString() + ".InitializeServices";
            try
            {
                if (IsMarkthalle)
                {
                    // MyStore.Location must exactly match one of the known location names.
                    // Otherwise all three lists stay empty and every Markthalle section flag is
                    // false.
                    Services = new StoreInformationServices(MyStore.Location);
                    MarkthalleInStoreAvailable = Services.MarkthalleInStore.Count > 0;
                    MarkthalleServicesAndStoresAvailable = Services.MarkthalleServicesAndStores.Count > 0;
                    MarkthalleForFamiliesAvailable = Services.MarkthalleForFamilies.Count > 0;
                }
                else
                {
                    Services = new StoreInformationServices();
                    // The task is not awaited, so its failures never reach the outer catch. Its
                    // own catch logs them under the same tag.
                    Task.Run(() => 
                    {
                        try
                        {
                            // Each service goes to exactly one list by its Name. A type title
                            // equal to "food" (case-sensitive) selects FoodServices, and anything
                            // else selects OtherServices.
                            foreach (var service in Gateway.Instance.MyStoreInfo.Services)
                            {
                                if (service.Type.Title.Equals("food"))
                                {
                                    Services.FoodServices.Add(service.Name);
                                }
                                else
                                {
                                    Services.OtherServices.Add(service.Name);
                                }
                            }

                            // Concessionaires are split the same way, but their Title is listed
                            // rather than a Name.
                            foreach (var concessionaire in Gateway.Instance.MyStoreInfo.Concessionaires)
                            {
                                if (concessionaire.Type.Title.Equals("food"))
                                {
                                    Services.FoodPartners.Add(concessionaire.Title);
                                }
                                else
                                {
                                    Services.OtherPartners.Add(concessionaire.Title);
                                }
                            }

                            // Set after both loops so the flags reflect the finished lists. For
                            // example, three food services and no others give
                            // FoodServicesAvailable true and OtherServicesAvailable false.
                            FoodServicesAvailable = Services.FoodServices.Count > 0;
                            OtherServicesAvailable = Services.OtherServices.Count > 0;
                            FoodPartnersAvailable = Services.FoodPartners.Count > 0;
                            OtherPartnersAvailable = Services.OtherPartners.Count > 0;
                        }
                        catch (Exception e2)
                        {
                            Track.Exception(tag, e2);
                        }
                    });
                }

                // A missing store info yields false rather than reading through null.
                if (MyStoreInfo != null)
                    IsPetrolstationAvailable = MyStoreInfo.Petrolstation.Fuel.Count > 0;
                else
                    IsPetrolstationAvailable = false;
            }
            catch (Exception e1)
            {
                Track.Exception(tag, e1);
            }
        }

        public ICommand CallStoreCommand { private set; get; }

        /// <summary>
        /// Shows an action sheet with a cancel button and two choices. The first choice is the
        /// phone label with the call resource text appended, and the second is the copy resource
        /// text. The method then acts on whichever button text comes back.
        /// </summary>
        public async void CallStoreAction()
        {
            var tag = ToString() + ".CallStoreAction";
            try
            {
                var phoneNumber = MyStore.PhoneLabel;
                var answer = await Application.Current.MainPage.DisplayActionSheet(null,
                    (string)Application.Current.Resources["ViewsStoreDetailPageCallStorePromptAnswerCancel"], null,
                    new string[]
                    {
                        phoneNumber + (string)Application.Current.Resources["ViewsStoreDetailPageCallStorePromptAnswerCall"],
                        (string)Application.Current.Resources["ViewsStoreDetailPageCallStorePromptAnswerCopy"]
                    });

                // The label is shown as it is, but the dialer and the clipboard get it with every
                // space removed. For example, "12 34 56" becomes "123456".
                phoneNumber = phoneNumber.Replace(" ", "");

                // The branch is picked by the texts of the buttons, so cancelling does nothing.
                if (answer.EndsWith((string)Application.Current.Resources["ViewsStoreDetailPageCallStorePromptAnswerCall"]))
                {
                    // The call choice is matched by its suffix because its button text begins with
                    // the phone number.
                    PhoneDialer.Open(phoneNumber);
                }
                else if (answer.Equals((string)Application.Current.Resources["ViewsStoreDetailPageCallStorePromptAnswerCopy"]))
                {
                    await Clipboard.SetTextAsync(phoneNumber);

                    Toast.MakeText((string)Application.Current.Resources["ViewsStoreDetailPageToastCopiedPhoneToClipboardText"], 3);
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            
            }
        }

        public ICommand NavigateToStoreCommand { private set; get; }

        /// <summary>
        /// Resolves a Location for the store and opens it in the device's map app, labelled with
        /// the store name. Stored coordinates are preferred, and the address is geocoded only when
        /// either coordinate is null or empty.
        /// </summary>
        public async void NavigateToStoreAction()
        {
            var tag = ToString() + ".NavigateToStoreAction";
            try
            {
                Location store = null;

                if (!string.IsNullOrEmpty(MyStore.Latitude) && !string.IsNullOrEmpty(MyStore.Longitude))
                {
                    // Any dot is turned into a comma, and the text is parsed with the German
                    // culture, whose decimal separator is a comma. This reads "51.5" as 51.5
                    // whatever the device culture is.
                    var latitude = MyStore.Latitude.Replace(".", ",");
                    var longitude = MyStore.Longitude.Replace(".", ",");
                    var germanCulture = new CultureInfo("de-DE");
                    store = new Location(double.Parse(latitude, germanCulture), double.Parse(longitude, germanCulture));
                }
                else
                {
                    // Geocodes the text "street, location label, Deutschland" and uses the first
                    // match. No match leaves store null.
                    store = (await Geocoding.GetLocationsAsync(

                        MyStore.Street + ", " + MyStore.LocationLabel + ", Deutschland")).FirstOrDefault();
                }

                var options = new MapLaunchOptions { Name = MyStore.NameLabel };

                try
                {
                    // Failures from the map launch are swallowed. Exceptions raised earlier in this
                    // method, such as from parsing or geocoding, reach the outer catch.
                    await Map.OpenAsync(store, options);
                }
                catch (Exception)
                {
                    // No map application available to open
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// For each day of the current week, it looks for a special opening hour entry whose end
        /// time falls on that day. When one is found, it overwrites that weekday's string in
        /// MyStore.OpeningDays. Days without a matching entry keep whatever OpeningDays already
        /// held.
        /// </summary>
        public void SetCurrentWeekSpecialOpeningHours()
        {
            var tag = ToString() + ".SetCurrentWeekSpecialOpeningHours";
            try
            {
                var closedLabel = (string)Application.Current.Resources["ViewsStoreDetailPageClosedLabelTest"];
                SpecialOpeningHour currentWeek = null;
                // Uses the first-four-day rule with Monday as the first day, the same rule
                // FirstDateOfWeekISO8601 assumes, so offset 0 resolves to that week's Monday.
                var currentWeekNumber = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now,
                    CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

                // i runs from 0 to 6 and is added as days to the week's Monday, so i = 0 is Monday
                // and i = 6 is Sunday.
                for (var i = 0; i < 7; i++)
                {
                    // Reset for each day so that an entry matched on one day is not applied to the
                    // next.
                    currentWeek = null;
                    var dateFromWeekNumberAndDayOfWeek = GetDateFromWeekNumberAndDayOfWeek(currentWeekNumber, i);

                    foreach (var sop in MyStore.SpecialOpeningHours)
                    {
                        // Endtime is read as seconds since the Unix epoch. Only its calendar date
                        // is compared, using the current culture's short date format on both
                        // sides, so the time of day is ignored.
                        var dt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                        var weekEndDate = dt.AddSeconds(Convert.ToInt64(sop.Endtime)).ToShortDateString();

                        if (dateFromWeekNumberAndDayOfWeek.ToShortDateString().Equals(weekEndDate))
                        {
                            currentWeek = sop;
                        }

                        // If several entries end on the same day, the last matching one in
                        // SpecialOpeningHours decides that day's string.
                        if (currentWeek != null)
                        {
                            switch (dateFromWeekNumberAndDayOfWeek.DayOfWeek)
                            {
                                case DayOfWeek.Monday:

                                    // An end value that is null, or whose text has fewer than
                                    // three characters, counts as closed and shows the closed
                                    // label, or an empty string if that resource is null.
                                    // Otherwise the day reads "start - end". For example, an end
                                    // of "0" gives the closed label, and a start of "08:00" with
                                    // an end of "20:00" gives "08:00 - 20:00". Every weekday below
                                    // follows the same rule.
                                    if (currentWeek.MondayEnd == null ||
                                        currentWeek.MondayEnd.ToString().Length < 3)
                                    {
                                        MyStore.OpeningDays.MondaysString = closedLabel ?? "";
                                    }
                                    else
                                    {
                                        MyStore.OpeningDays.MondaysString = currentWeek.MondayStart + " - " +
                                                                            currentWeek.MondayEnd;
                                    }

                                    break;
                                case DayOfWeek.Tuesday:

                                    if (currentWeek.TuesdayEnd == null || currentWeek.TuesdayEnd.ToString().Length < 3)
                                    {
                                        MyStore.OpeningDays.TuesdaysString = closedLabel ?? "";
                                    }
                                    else
                                    {
                                        MyStore.OpeningDays.TuesdaysString = currentWeek.TuesdayStart + " - " +
                                                                             currentWeek.TuesdayEnd;
                                    }

                                    break;
                                case DayOfWeek.Wednesday:

                                    if (currentWeek.WednesdayEnd == null ||
                                        currentWeek.WednesdayEnd.ToString().Length < 3)
                                    {
                                        MyStore.OpeningDays.WednesdaysString = closedLabel ?? "";
                                    }
                                    else
                                    {
                                        MyStore.OpeningDays.WednesdaysString = currentWeek.WednesdayStart + " - " +
                                                                               currentWeek.WednesdayEnd;
                                    }

                                    break;
                                case DayOfWeek.Thursday:

                                    if (currentWeek.ThursdayEnd == null ||
                                        currentWeek.ThursdayEnd.ToString().Length < 3)
                                    {
                                        MyStore.OpeningDays.ThursdaysString = closedLabel ?? "";
                                    }
                                    else
                                    {
                                        MyStore.OpeningDays.ThursdaysString = currentWeek.ThursdayStart + " - " +
                                                                              currentWeek.ThursdayEnd;
                                    }

                                    break;
                                case DayOfWeek.Friday:

                                    if (currentWeek.FridayEnd == null || currentWeek.FridayEnd.ToString().Length < 3)
                                    {
                                        MyStore.OpeningDays.FridaysString = closedLabel ?? "";
                                    }
                                    else
                                    {
                                        MyStore.OpeningDays.FridaysString = currentWeek.FridayStart + " - " +
                                                                            currentWeek.FridayEnd;
                                    }

                                    break;
                                case DayOfWeek.Saturday:

                                    if (currentWeek.SaturdayEnd == null ||
                                        currentWeek.SaturdayEnd.ToString().Length < 3)
                                    {
                                        MyStore.OpeningDays.SaturdaysString = closedLabel ?? "";
                                    }
                                    else
                                    {
                                        MyStore.OpeningDays.SaturdaysString = currentWeek.SaturdayStart + " - " +
                                                                              currentWeek.SaturdayEnd;
                                    }

                                    break;
                                case DayOfWeek.Sunday:

                                    if (currentWeek.SundayEnd == null || currentWeek.SundayEnd.ToString().Length < 3)
                                    {
                                        MyStore.OpeningDays.SundaysString = closedLabel ?? "";
                                    }
                                    else
                                    {
                                        MyStore.OpeningDays.SundaysString = currentWeek.SundayStart + " - " +
                                                                            currentWeek.SundayEnd;
                                    }

                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Returns the Monday of the given week. It finds the Thursday in 1 January's week, counts
        /// weekOfYear weeks from it and steps back three days to Monday. For example, if 1 January
        /// is a Tuesday, daysOffset is 4 - 2 = 2, so the Thursday is 3 January. That Thursday is in
        /// week 1, so weekNum for week 1 becomes 0, and the result is 31 December, the Monday of
        /// week 1. When 1 January is a Friday or Saturday, the offset is negative and the Thursday
        /// falls in the previous year's last week. Its number is then not 1, so no week is
        /// subtracted.
        /// </summary>
        public DateTime FirstDateOfWeekISO8601(int year, int weekOfYear)
        {
            DateTime jan1 = new DateTime(year, 1, 1);
            int daysOffset = DayOfWeek.Thursday - jan1.DayOfWeek;
            DateTime firstThursday = jan1.AddDays(daysOffset);
            var cal = CultureInfo.CurrentCulture.Calendar;
            int firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            var weekNum = weekOfYear;
            if (firstWeek == 1)
            {
                weekNum -= 1;
            }
            var result = firstThursday.AddDays(weekNum * 7);
            return result.AddDays(-3);
        }

        /// <summary>
        /// dayOfWeek is a day offset from that week's Monday, from 0 to 6.
        /// </summary>
        private DateTime GetDateFromWeekNumberAndDayOfWeek(int weekNumber, int dayOfWeek)
        {
            // The year comes from today's date. A week 52 or 53 seen in January belongs to the
            // previous year and is resolved against that year.
            var now = DateTime.Now;
            var year = now.Year;
            if (weekNumber >= 52 && now.Month == 1)
                year -= 1;
            DateTime firstDayOfWeek = FirstDateOfWeekISO8601(year, weekNumber);

            return firstDayOfWeek.AddDays(dayOfWeek);
        }

        /// <summary>
        /// The getter builds a new Command on every read, as do the other expression-bodied command
        /// properties below. The two commands assigned in Initialize are created only once.
        /// </summary>
        public ICommand OnChangeStoreClickedCommand => new Command(OnChangeStoreClickedCommandAction);

        /// <summary>
        /// With internet access, it reports the navigation to Analytics and then pushes the
        /// onboarding page modally. Offline, it shows an alert built from resource texts on the
        /// main thread instead.
        /// </summary>
        private async void OnChangeStoreClickedCommandAction()
        {
            var tag = ToString() + ". OnChangeStoreClickedCommandAction";
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    Analytics.Instance.OnNavigateTo("OnBoardingPage");
                    await Shell.Current.Navigation.PushModalAsync(new OnBoardingPage());
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(
                            (string)Application.Current.Resources[
                                "ViewsStoreDetailPageOfflineAlertTitle"],
                            (string)Application.Current.Resources[
                                "ViewsStoreDetailPageOfflineAlertMessage"],
                            (string)Application.Current.Resources[
                                "ViewsBaseDefaultOkButtonText"]);
                    });
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public ICommand OpeningHoursCommand => new Command(OpeningHoursCommandAction);

        /// <summary>
        /// Shows the overlay together with the opening hours frame. CloseOverlayCommandAction
        /// clears all three flags, so either frame can be opened again afterwards.
        /// </summary>
        public void OpeningHoursCommandAction()
        {
            var tag = ToString() + ".OpeningHoursCommandAction";
            try
            {
                ShowOverlay = true;
                ShowOpeningHoursFrame = true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public ICommand GasPricesCommand => new Command(GasPricesCommandAction);

        /// <summary>
        /// Shows the overlay together with the gas prices frame only, leaving the opening hours
        /// frame flag unchanged.
        /// </summary>
        public void GasPricesCommandAction()
        {
            var tag = ToString() + ".GasPricesCommandAction";
            try
            {
                ShowOverlay = true;
                ShowGasPricesFrame = true;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public ICommand CloseOverlayCommand => new Command(CloseOverlayCommandAction);

        public void CloseOverlayCommandAction()
        {
            var tag = ToString() + ".CloseOverlayCommandAction";
            try
            {
                ShowOverlay = false;
                ShowOpeningHoursFrame = false;
                ShowGasPricesFrame = false;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public ICommand OnServiceTappedCommand => new Command<string>(OnServiceTappedCommandAction);

        /// <summary>
        /// field is the command parameter "1" to "4", and it selects a list whose title and icon
        /// depend on IsMarkthalle. For a Markthalle, "1" opens in-store, "2" services and stores,
        /// and "3" families. Otherwise "1" opens food services, "2" food partners, "3" other
        /// partners and "4" other services. "4" for a Markthalle, or any other value, still opens a
        /// ServicesPage, but with an empty title, image and list. A null field throws and is
        /// logged.
        /// </summary>
        public void OnServiceTappedCommandAction(string field)
        {
            var tag = ToString() + ".OnServiceTappedCommandAction";
            try
            {
                var title = "";
                var img = "";
                var serviceList = new List<string>();
                if (field.Equals("1"))
                {
                    if (!IsMarkthalle)
                    {
                        title = "Food-Services";
                        img = "platter.svg";
                        // The page receives the Services list object itself, not a copy.
                        serviceList = Services.FoodServices;
                    }
                    else
                    {
                        title = "Vor Ort";
                        img = "mapmarkercheck.svg";
                        serviceList = Services.MarkthalleInStore;
                    }
                }
                else if (field.Equals("2"))
                {
                    if (!IsMarkthalle)
                    {
                        title = "Food-Partner";
                        img = "dinner.svg";
                        serviceList = Services.FoodPartners;
                    }
                    else
                    {
                        title = "Services & Fachmärkte";
                        img = "star.svg";
                        serviceList = Services.MarkthalleServicesAndStores;
                    }
                }
                else if (field.Equals("3"))
                {
                    if (!IsMarkthalle)
                    {
                        title = "Weitere Partner";
                        img = "bag2.svg";
                        serviceList = Services.OtherPartners;
                    }
                    else
                    {
                        title = "Für Familien";
                        img = "teddy.svg";
                        serviceList = Services.MarkthalleForFamilies;
                    }
                }
                else if (field.Equals("4") && !IsMarkthalle)
                {
                    title = "Weitere Services";
                    img = "store.svg";
                    serviceList = Services.OtherServices;
                }

                Shell.Current.Navigation.PushModalAsync(new ServicesPage(title, img, serviceList));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Reads the main display's width, which Xamarin.Essentials reports in pixels. A width of
        /// 640 or less gives font size 14, and anything wider gives 16. For example, 640 gives 14
        /// and 720 gives 16.
        /// </summary>
        public void SetFontSizesForSmallDevices()
        {
            var tag = ToString() + ".SetFontSizesForSmallDevices";
            try
            {
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                var width = mainDisplayInfo.Width;

                var small = 640;

                if (width <= small)
                {
                    Fontsize = 14;
                    RaisePropertyChanged(nameof(Fontsize));
                }
                else
                {
                    Fontsize = 16;
                    RaisePropertyChanged(nameof(Fontsize));
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }
    }
}
