using System.Collections.Generic;
using System.Linq;
using DravaVo.Features.OnBoarding.Views;
using DravaVo.Features.StoreDetail.ViewModels;
using DravaVo.Features.StoreDetail.Views;
using Tests.App;
using Tests.ShoppingList;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using VelvaRiaApp = Tests.VelvaRia.App;

namespace Tests.StoreDetail
{
    /// <summary>The store detail page of the store 1001 as found by the store search.</summary>
    public class StoreDetailTests
    {
        private readonly StoreDetailPage _page;
        private readonly StoreDetailPageViewModel _vm;

        public StoreDetailTests()
        {
            Screen.Start();
            // Searches within radius 50 of the given coordinates; store 1001 must be among the
            // results.
            var stores = VelvaRiaApp.Next<StoresReceivedEvent>(() => Gateway.Instance.Store.GetStoresNearMe(51.2368, 6.7205, 50)).Stores;
            Gateway.Instance.Storage.SaveMyStore(stores.Single(s => s.Bkz == "1001"));
            // Saving the store loads its details afterwards, so the petrol station id is waited
            // for before the page is built.
            Assert.True(Wait.For(() => Gateway.Instance.MyStoreInfo?.Petrolstation?.Id == "T1001"));
            _page = Screen.Show(new StoreDetailPage());
            _vm = Assert.IsType<StoreDetailPageViewModel>(_page.BindingContext);
        }

        [Fact]
        public void DetailShowsTheStoreWithThisWeeksSpecialHoursFuelPricesAndServices()
        {
            var texts = Screen.Texts(_page);
            // The first four texts are name, street, postcode with city, and phone.
            Assert.Equal(new[] { "mein Markt Düsseldorf", "Heerdter Landstraße 120", "40549 Düsseldorf", "+49 211 12345" }, texts.Take(4));
            Assert.Equal(new[] { "Freitag", "07:00 - 22:00", "Samstag", "08:00 - 18:00" }, texts.SkipWhile(t => t != "Freitag").Take(4));
            // A price is shown in pieces: "1,65", then "9", then "€".
            Assert.Equal(new[] { "Diesel", "1,65", "9", "€", "Super E10" }, texts.SkipWhile(t => t != "Diesel").Take(5));

            Screen.OnMain(() => _vm.OpeningHoursCommand.Execute(null));
            Assert.True(_vm.ShowOverlay && _vm.ShowOpeningHoursFrame);
            Screen.OnMain(() => _vm.CloseOverlayCommand.Execute(null));
            // Closing the overlay must clear both flags, not just the overlay.
            Assert.False(_vm.ShowOverlay || _vm.ShowOpeningHoursFrame);

            Assert.True(Wait.For(() => _vm.FoodServicesAvailable && _vm.OtherPartnersAvailable));
            // Service "3" opens a modal ServicesPage whose only texts are its heading and the
            // partner.
            Screen.OnMain(() => _vm.OnServiceTappedCommand.Execute("3"));
            Assert.True(Wait.For(() => Shell.Current.Navigation.ModalStack.Last() is ServicesPage));
            Assert.Equal(new[] { "Weitere Partner", "Schlüsseldienst" }, Screen.Texts(Shell.Current.Navigation.ModalStack.Last()));

            // A new flyout view must pick up the saved store by itself.
            var flyout = new FlyoutStoreInfoView();
            Assert.True(Wait.For(() => Screen.Texts(flyout).Contains("mein Markt Düsseldorf")));
        }

        [Fact]
        public void PhoneNumberIsDialledOrCopiedAndTheRouteShownOnTheMap()
        {
            var shown = new List<string>();
            StandIn.RequestShown += (s, request) => shown.Add(request);
            Android.Widget.Toast.Shown += (s, toast) => shown.Add("toast: " + toast);
            // Switches to English so the answer choices and the toast read in English.
            AppSetup.SwitchTo("en", "ViewsStoreDetailPageChangeStoreButtonText", "Change store");
            Screen.OnMain(() => _vm.CallStoreCommand.Execute(null));
            // The first dialog is answered with the call choice and the second with copy.
            Screen.Answer(null, "+49 211 12345 call");
            Screen.OnMain(() => _vm.CallStoreCommand.Execute(null));
            Screen.Answer(null, "Copy number");
            Screen.OnMain(() => _vm.NavigateToStoreCommand.Execute(null));
            Assert.True(Wait.For(() => shown.Count == 4));
            // The dialled and copied number has its spaces dropped: "+49 211 12345" becomes
            // "+4921112345".
            Assert.Equal(new[] { "dial: +4921112345", "copied: +4921112345", "toast: Phone number copied", "map: mein Markt Düsseldorf at 51.2372,6.7214" }, shown);
        }

        [Fact]
        public void ChangeStoreOpensTheStorePickerOnlyWhenOnline()
        {
            // Network access is shared state, so it is restored in finally even if the dialog is
            // not answered.
            StandIn.NetworkAccess = NetworkAccess.None;
            try
            {
                Screen.OnMain(() => _vm.OnChangeStoreClickedCommand.Execute(null));
                Screen.Answer("Keine Verbindung", "OK");
            }
            finally
            {
                StandIn.NetworkAccess = NetworkAccess.Internet;
            }
            // Offline, the tap only shows the notice, and the detail page stays on top.
            Assert.IsType<StoreDetailPage>(Shell.Current.Navigation.ModalStack.Last());
            Screen.OnMain(() => _vm.OnChangeStoreClickedCommand.Execute(null));
            Assert.True(Wait.For(() => Shell.Current.Navigation.ModalStack.Last() is OnBoardingPage));
        }
    }
}
