/*
 * Shows the current store's name, street, location and today's opening-hours line in a flyout, and
 * keeps them current through message-bus events. The constructor and each handler follow the same
 * sequence: obtain the Store, have it build today's opening-hours text from three localized
 * resource strings (or built-in fallback literals when the resource dictionary lacks the key),
 * then call UpdateLabels to copy the store's properties onto the labels on the main thread. The
 * _myStore field is the shared state every handler writes and UpdateLabels reads. A store-change
 * event replaces it after a five-second delay, while the resume and language handlers act only
 * once a store is already set.
 */
using System;
using System.Linq;
using EventBus;
using EventBus.Interfaces;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.StoreInfo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.StoreDetail.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutStoreInfoView
    {
        /// <summary>
        /// Store whose data the labels show. The store-change and resume handlers replace it, and
        /// UpdateLabels reads it when its queued main-thread action runs, so a later replacement
        /// wins.
        /// </summary>
        private Store _myStore;
        /// <summary>
        /// Subscription handles returned by the message bus are kept in fields for the view's
        /// lifetime; nothing else in this class reads them.
        /// </summary>
        private ISubscription<MyStoreChangedEvent> MyStoreChangedSub;
        private ISubscription<AppLifecycleEventResume> ResumeSub;
        private ISubscription<LanguageResourcesLoadedEvent> LangResourcesLoadedSub;

        public FlyoutStoreInfoView()
        {
            // Must run first so the named labels exist before UpdateLabels writes to them.
            InitializeComponent();

            _myStore = Gateway.Instance.MyStore;

            // Only the presence of the open-till key selects the localized set; the closing and
            // closed texts are then read by indexer alongside it.
            if (Xamarin.Forms.Application.Current.Resources.Any() &&
                Xamarin.Forms.Application.Current.Resources.ContainsKey("ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"))
            {
                _myStore.SetCurrentDayOpeningHours(
                    (string) Xamarin.Forms.Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"],
                    (string) Xamarin.Forms.Application.Current.Resources[
                        "ViewsFlyoutStoreInfoViewStoreInfoOpenTillClosingText"],
                    (string) Xamarin.Forms.Application.Current.Resources[
                        "ViewsFlyoutStoreInfoViewStoreInfoTodayClosedText"]);
            }
            else
            {
                _myStore.SetCurrentDayOpeningHours("Heute bis", "Uhr geöffnet", "Heute geschlossen");
            }

            MyStoreChangedSub = MessageBus.Instance.Subscribe<MyStoreChangedEvent>(OnMyStoreChanged);
            ResumeSub = MessageBus.Instance.Subscribe<AppLifecycleEventResume>(OnLaunchOrResume);
            LangResourcesLoadedSub = MessageBus.Instance.Subscribe<LanguageResourcesLoadedEvent>(OnLanguageResourcesLoaded);

            // Fills the labels once from the store formatted above; later updates come only from
            // the subscribed handlers.
            UpdateLabels();
        }

        private void OnMyStoreChanged(MyStoreChangedEvent e)
        {
            var tag = this + ".OnMyStoreChanged";

            try
            {
                // The callback returns false below, so it fires exactly once, five seconds after
                // the event. The outer catch covers only scheduling the timer, not work done
                // inside the callback.
                Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                {
                    // The store swap and formatting are marshalled to the main thread, and the
                    // inner catch tracks any failure there.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // The event's store replaces the current one and is formatted with the
                            // current resources before display.
                            _myStore = e.Store;

                            if (Xamarin.Forms.Application.Current.Resources.Any() &&
                                Xamarin.Forms.Application.Current.Resources.ContainsKey("ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"))
                            {
                                _myStore.SetCurrentDayOpeningHours(
                                    (string) Xamarin.Forms.Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"],
                                    (string) Xamarin.Forms.Application.Current.Resources[
                                        "ViewsFlyoutStoreInfoViewStoreInfoOpenTillClosingText"],
                                    (string) Xamarin.Forms.Application.Current.Resources[
                                        "ViewsFlyoutStoreInfoViewStoreInfoTodayClosedText"]);
                            }
                            else
                            {
                                _myStore.SetCurrentDayOpeningHours("Heute bis", "Uhr geöffnet", "Heute geschlossen");
                            }

                            UpdateLabels();
                        }
                        catch (Exception exception)
                        {
                            Track.Exception(tag, exception);
                        }
                    });

                    return false;
                });
            }
            catch (Exception exception)
            {
                Track.Exception(tag, exception);
            }
        }

        private void OnLaunchOrResume(AppLifecycleEventStart e)
        {
            var tag = this + ".OnLaunchOrResume";

            try
            {
                // Refreshes only if a store was already set. The store is then re-read from
                // Gateway rather than kept, so a store changed while the app was paused is picked
                // up.
                if (_myStore != null)
                {
                    _myStore = Gateway.Instance.MyStore;

                    if (Xamarin.Forms.Application.Current.Resources.Any() &&
                        Xamarin.Forms.Application.Current.Resources.ContainsKey("ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"))
                    {
                        _myStore.SetCurrentDayOpeningHours(
                            (string) Xamarin.Forms.Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"],
                            (string) Xamarin.Forms.Application.Current.Resources[
                                "ViewsFlyoutStoreInfoViewStoreInfoOpenTillClosingText"],
                            (string) Xamarin.Forms.Application.Current.Resources[
                                "ViewsFlyoutStoreInfoViewStoreInfoTodayClosedText"]);
                    }
                    else
                    {
                        _myStore.SetCurrentDayOpeningHours("Heute bis", "Uhr geöffnet", "Heute geschlossen");
                    }

                    UpdateLabels();
                }
            }
            catch (Exception exception)
            {
                Track.Exception(tag, exception);
            }
        }

        private void UpdateLabels()
        {
            var tag = this + ".UpdateLabels";

            // All label writes happen on the main thread. The lambda reads _myStore when it runs,
            // not when it is queued, and any exception it raises, such as from a null store, is
            // tracked instead of thrown.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    StoreNameLabel.Text = _myStore.NameLabel;
                    StoreStreet.Text = _myStore.Street;
                    StoreLocationLabel.Text = _myStore.LocationLabel;
                    StoreCurrentDayOpeningHours.Text = _myStore.CurrentDayOpeningHours;
                }
                catch (Exception exception)
                {
                    Track.Exception(tag, exception);
                }
            });
        }

        private void OnLanguageResourcesLoaded(LanguageResourcesLoadedEvent e)
        {
            var tag = this + ".OnLanguageResourcesLoaded";

            try
            {
                // Keeps the current store but rebuilds its opening-hours text, so the line uses
                // the newly loaded language strings.
                if (_myStore != null)
                {
                    if (Xamarin.Forms.Application.Current.Resources.Any() &&
                        Xamarin.Forms.Application.Current.Resources.ContainsKey("ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"))
                    {
                        _myStore.SetCurrentDayOpeningHours(
                            (string) Xamarin.Forms.Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"],
                            (string) Xamarin.Forms.Application.Current.Resources[
                                "ViewsFlyoutStoreInfoViewStoreInfoOpenTillClosingText"],
                            (string) Xamarin.Forms.Application.Current.Resources[
                                "ViewsFlyoutStoreInfoViewStoreInfoTodayClosedText"]);
                    }
                    else
                    {
                        _myStore.SetCurrentDayOpeningHours("Heute bis", "Uhr geöffnet", "Heute geschlossen");
                    }

                    UpdateLabels();
                }
            }
            catch (Exception exception)
            {
                Track.Exception(tag, exception);
            }
        }
    }
}
