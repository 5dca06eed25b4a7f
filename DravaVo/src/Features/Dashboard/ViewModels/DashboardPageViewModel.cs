using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Features.Dashboard.Models;
using EventBus;
using EventBus.Interfaces;
using Real.PAYBACK.Integration;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.Schemas;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelreVel.AppBackend.Model;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Forms;

namespace DravaVo.Features.Dashboard.ViewModels
{
    /// <summary>
    /// The dashboard of the chosen store: its feed teasers, the coupon tile and the PAYBACK points card. Each
    /// appearance asks for the feed and the coupon count again and shows the balance the PAYBACK manager holds.
    /// </summary>
    public class DashboardPageViewModel : ViewModelBase
    {
        private ObservableCollection<FeedItem> _feedItems = new ObservableCollection<FeedItem>();
        private CouponStatusModel _couponStatus = new CouponStatusModel();
        private string _paybackPoints;
        private bool _isPaybackPointsVisible;
        /// <summary>
        /// Handle of the current coupon subscription, replaced on each appearance after the old one
        /// is released.
        /// </summary>
        private ISubscription<CouponsAvailableEvent> CouponsAvailableSub;

        public ObservableCollection<FeedItem> FeedItems
        {
            get => _feedItems;
            set => SetProperty(ref _feedItems, value);
        }

        public CouponStatusModel CouponStatus
        {
            get => _couponStatus;
            set => SetProperty(ref _couponStatus, value);
        }

        public string PaybackPoints
        {
            get => _paybackPoints;
            set => SetProperty(ref _paybackPoints, value);
        }

        public bool IsPaybackPointsVisible
        {
            get => _isPaybackPointsVisible;
            set => SetProperty(ref _isPaybackPointsVisible, value);
        }

        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public ICommand OnFeedItemTappedCommand => new Command<FeedItem>(OnFeedItemTapped);

        public void OnAppearing()
        {
            var tag = $"{this}.OnAppearing";
            try
            {
                // App.OnStart shows the loading dialog; start-up ends on the dashboard.
                LoadingDialog.HideDialog();

                // The page calls this on every appearance, so the handlers are detached first.
                ApiEvents.Instance.Feed.RequestComplete -= OnFeedReceived;
                ApiEvents.Instance.Feed.RequestComplete += OnFeedReceived;
                PaybackEvents.PaybackBalanceReceived -= OnPaybackBalanceReceived;
                PaybackEvents.PaybackBalanceReceived += OnPaybackBalanceReceived;
                // On the first appearance the handle is null, which UnSubscribe ignores. Releasing
                // first keeps one coupon handler however often the page appears.
                MessageBus.Instance.UnSubscribe(CouponsAvailableSub);
                CouponsAvailableSub = MessageBus.Instance.Subscribe<CouponsAvailableEvent>(OnCouponsAvailable);

                // Shows the balance already held before the requests go out;
                // OnPaybackBalanceReceived updates it later.
                ShowPaybackPoints();
                Gateway.Instance.FeedApi.GetFeed();
                Gateway.Instance.CouponCenter.CheckCoupons();
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnFeedReceived(object sender, FeedEventArgs e)
        {
            var tag = $"{this}.OnFeedReceived";
            try
            {
                // A failed request or the feed of another store leaves the teasers shown.
                if (!e.IsSuccess || e.Items == null || e.Bkz != Gateway.Instance.MyStore?.Bkz)
                {
                    Track.Warning(tag, e.Message);
                    return;
                }
                // The event may arrive off the UI thread. The whole collection is replaced on the
                // main thread rather than edited in place.
                Device.BeginInvokeOnMainThread(() => FeedItems = new ObservableCollection<FeedItem>(e.Items));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnCouponsAvailable(CouponsAvailableEvent e)
        {
            // Set on the main thread. A new model instance is assigned each time instead of
            // changing the old one.
            Device.BeginInvokeOnMainThread(() => CouponStatus = new CouponStatusModel { CouponsAvailable = e.CouponsAvailable });
        }

        private void OnPaybackBalanceReceived(object sender, ObjectEventArgs e)
        {
            Device.BeginInvokeOnMainThread(ShowPaybackPoints);
        }

        private void ShowPaybackPoints()
        {
            var tag = $"{this}.ShowPaybackPoints";
            try
            {
                var manager = PaybackManager.Instance;
                PaybackPoints = manager.Balance?.AvailablePointsAmount;
                // Visible only with an active service and a loaded balance. A null balance hides
                // the card even when active.
                IsPaybackPointsVisible = manager.ServiceStatus == ServiceStatusStates.active && PaybackPoints != null;
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }

        private void OnFeedItemTapped(FeedItem feedItem)
        {
            // feedItem may be null; the event is then tracked with a null id.
            Track.Event($"{this}.OnFeedItemTapped", feedItem?.Id);
        }
    }
}
