using EventBus;
using EventBus.Interfaces;
using TortaRex;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Features.Account.Views;
using DravaVo.Features.CouponCenter.Helpers;
using VelvaRia;
using VelvaRia.CouponCenter.Models;
using VelvaRia.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DravaVo.Features.CouponCenter.ViewModels
{
    /// <summary>
    /// View model for the coupon list screen. Every public entry point catches and tracks its own
    /// exceptions, so a failure leaves the screen in its last state instead of crashing.
    /// </summary>
    public class CouponCenterPageViewModel : ViewModelBase
    {
        private ObservableCollection<CouponDetailsModel> _couponsCollection;
        public ObservableCollection<CouponDetailsModel> CouponsCollection
        {
            get { return _couponsCollection; }

            set { SetProperty(ref _couponsCollection, value, nameof(CouponsCollection)); }
        }

        private bool _isActivated;
        public bool IsActivated
        {
            get { return _isActivated; }

            set { SetProperty(ref _isActivated, value, nameof(IsActivated)); }
        }

        private bool _isActivationRequested;
        public bool IsActivationRequested
        {
            get { return _isActivationRequested; }

            set { SetProperty(ref _isActivationRequested, value, nameof(IsActivationRequested)); }
        }

        private bool _isCouponListEmpty;
        public bool IsCouponListEmpty
        {
            get { return _isCouponListEmpty; }

            set { SetProperty(ref _isCouponListEmpty, value, nameof(IsCouponListEmpty)); }
        }

        private ISubscription<CouponsReceivedEvent> CouponsReceivedSub { get; set; }

        /// <summary>
        /// Initialize already catches its own exceptions; this outer guard only covers anything
        /// thrown before it runs.
        /// </summary>
        public CouponCenterPageViewModel()
        {
            var tag = $"{this}.ctor";

            try
            {
                Initialize();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public void Initialize()
        {
            var tag = $"{this}.Initialize";

            try
            {
                // A fresh empty collection with the empty flag set means the screen shows its
                // empty state until the first CouponsReceivedEvent arrives.
                CouponsCollection = new ObservableCollection<CouponDetailsModel>();
                IsCouponListEmpty = true;
                IsActivated = true;
                IsActivationRequested = false;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// async void because it is called as a page lifecycle hook; exceptions can only surface
        /// through the catch below.
        /// </summary>
        public async void OnAppearing()
        {
            var tag = $"{this}.OnAppearing";

            try
            {
                // The loading dialog is hidden later by OnCouponRequestComplete or
                // ActivateCouponCenter, not here, except where no coupons are requested.
                Device.BeginInvokeOnMainThread(() => LoadingDialog.ShowDialog());

                IsCouponListEmpty = true;
                // Raised explicitly as well, so bindings refresh even when SetProperty sees no
                // change in the value.
                RaisePropertyChanged("IsCouponListEmpty");

                IsActivated = true;

                // A signed-in user without the feature enabled is activated on entry. Guests have
                // null Data and skip straight to the coupon count check.
                if (Gateway.Instance.AppUser.Data != null && !Gateway.Instance.AppUser.Data.IsCouponCenterEnabled)
                {
                    IsActivationRequested = true;
                    ActivateCouponCenter();
                }
                else if (Gateway.Instance.CouponCenter.Status.CouponsAvailable > 0)
                {
                    GetCoupons();
                }
                // Without a GetCoupons request above, whose reply carries them too, the
                // persistent coupons alone are published.
                else if (Gateway.Instance.CouponCenter.HasPersistentCoupons)
                {
                    CouponsReceivedSub = MessageBus.Instance.Subscribe<CouponsReceivedEvent>(OnCouponRequestComplete);
                    Gateway.Instance.CouponCenter.GetPersistentCoupons();
                    // The dialog is hidden here without waiting for the persistent coupons to
                    // arrive.
                    Device.BeginInvokeOnMainThread(() => LoadingDialog.HideDialog());
                    return;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => LoadingDialog.HideDialog());
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// A flag set before opening the external browser is consumed here, so the next
        /// disappearance is treated as an ordinary one.
        /// </summary>
        public void OnDisappearing()
        {
            var tag = $"{this}.OnDisappearing";

            try
            {
                if (NavigationHelper.Instance.IsNavigatingInternal)
                {
                    NavigationHelper.Instance.IsNavigatingInternal = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Subscribes before requesting so a reply raised synchronously by the gateway is not
        /// missed. OnCouponRequestComplete removes the subscription.
        /// </summary>
        public void GetCoupons()
        {
            var tag = $"{this}.GetCoupons";

            try
            {
                CouponsReceivedSub = MessageBus.Instance.Subscribe<CouponsReceivedEvent>(OnCouponRequestComplete);
                Gateway.Instance.CouponCenter.GetCoupons();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        /// <summary>
        /// Returns early for guests. The local flag is set at once, while the user record is
        /// persisted in the background.
        /// </summary>
        public void ActivateCouponCenter()
        {
            var tag = $"{this}.ActivateCouponCenter";

            try
            {
                if (Gateway.Instance.AppUser.Data == null)
                    return;

                // IsActivationRequested lets an explicit request enable the feature even when the
                // stored user record still has it off.
                if (IsActivationRequested || Gateway.Instance.AppUser.Data.IsCouponCenterEnabled)
                {
                    GetCoupons();
                    IsActivated = true;

                    Task.Run(() =>
                    {
                        // Runs off the UI thread. The check avoids rewriting and saving the user
                        // record when it is already enabled.
                        if (!Gateway.Instance.AppUser.Data.IsCouponCenterEnabled)
                        {
                            Gateway.Instance.AppUser.Data.IsCouponCenterEnabled = true;
                            Gateway.Instance.AppUser.SaveChanges();
                        }
                    });
                }
                else
                    Device.BeginInvokeOnMainThread(() => LoadingDialog.HideDialog());
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #region Commands

        public ICommand ActivateCouponsCommand
        {
            get { return new Command(ActivateCouponsCommandAction); }
        }
        private async void ActivateCouponsCommandAction()
        {
            var tag = $"{this}.ActivateCouponsCommandAction";

            try
            {
                Device.BeginInvokeOnMainThread(() => LoadingDialog.ShowDialog());

                // Set before the sign-in check so activation can continue after the user returns
                // from the login page.
                IsActivationRequested = true;

                if (Gateway.Instance.AppUser.Data != null)
                {
                    ActivateCouponCenter();
                    return;
                }

                // Guests get no activation. The dialog is closed before pushing the login page,
                // which receives this page's name.
                Device.BeginInvokeOnMainThread(() => LoadingDialog.HideDialog());

                Analytics.Instance.OnNavigateTo("LoginPage", null);
                await Shell.Current.Navigation.PushAsync(new LoginPage("CouponCenterPage"));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        public ICommand MyFamilyLoginBannerTappedCommand
        {
            get { return new Command(MyFamilyLoginBannerTappedCommandAction); }
        }
        private async void MyFamilyLoginBannerTappedCommandAction()
        {
            var tag = $"{this}.MyFamilyLoginBannerTappedCommandAction";

            try
            {
                // Marks the coming disappearance as caused by opening the browser, for
                // OnDisappearing.
                NavigationHelper.Instance.IsNavigatingInternal = true;

                Analytics.Instance.OnNavigateTo("Browser: https://www.shop.example/meine-familie/", null);
                await Browser.OpenAsync("https://www.shop.example/meine-familie/");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Unsubscribes first, so each request is handled once even if the event is raised again.
        /// </summary>
        private void OnCouponRequestComplete(CouponsReceivedEvent e)
        {
            var tag = $"{this}.OnCouponRequestCompleted";

            try
            {
                MessageBus.Instance.UnSubscribe(CouponsReceivedSub);

                // The list is cleared on both success and failure, so stale coupons are never left
                // shown after a failed request.
                CouponsCollection.Clear();

                if (e.IsSuccess)
                {
                    foreach (var coupon in e.Coupons)
                    {
                        CouponsCollection.Add(coupon);
                    }
                    // Derived from the event's list, so a successful response with zero coupons
                    // still shows the empty state.
                    IsCouponListEmpty = !e.Coupons.Any();
                    RaisePropertyChanged("IsCouponListEmpty");
                }
                else
                {
                    IsCouponListEmpty = true;
                    RaisePropertyChanged("IsCouponListEmpty");
                }

                Device.BeginInvokeOnMainThread(() => LoadingDialog.HideDialog());
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        #endregion
    }
}
