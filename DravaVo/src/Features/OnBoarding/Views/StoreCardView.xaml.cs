/*
 * A tappable card bound to a Store: tapping saves that store as the user's store and, on the app's
 * first launch, records it as the initial choice. If the main page is not yet the AppShell,
 * onboarding is marked complete and the shell is installed; otherwise the existing shell navigates
 * to the dashboard. A store-selected analytics event carrying the store's Bkz follows. Errors are
 * logged through Track.Exception.
 */
using System;
using System.Collections.Generic;
using TortaRex;
using DravaVo.Features.Push;
using DravaVo.Resources;
using VelvaRia;
using VelvaRia.StoreInfo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.OnBoarding.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StoreCardView : ContentView
	{
		public StoreCardView()
		{
			InitializeComponent();
		}

        public async void OnStoreCardTapped(object sender, EventArgs e)
        {
            var tag = this + ".OnStoreCardTapped";
            try
            {
                // BindingContext must be a Store; a bad cast lands in the outer catch, which logs
                // and installs a new AppShell.
                Gateway.Instance.Storage.SaveMyStore((Store)BindingContext);
                HandleFirstStoreSelectedEvent((Store)BindingContext);
                if (Application.Current.MainPage.GetType() != typeof(AppShell))
                {
                    ServiceManager.Instance.SetOnBoardingComplete();
                    Application.Current.MainPage = new AppShell();
                }
                else
                {
                    // Navigation errors are caught here so the analytics event below still fires.
                    try
                    {
                        Analytics.Instance.OnNavigateTo("DashboardPage");
                        await Shell.Current.GoToAsync("//DashboardPage");
                    }
                    catch (Exception e1)
                    {
                        Track.Exception(tag, e1);
                    }
                }
                if (BindingContext != null)
                {
                    var store = (Store)BindingContext;
                    var args = new Dictionary<string, string>{
                        {
                           CustomEventProperties.StoreBKZ, store.Bkz
                        }
                    };
                    Analytics.Instance.OnCustomEvent(CustomEvents.StoreSelected, args);
                }
            }
            catch(Exception e2)
            {
                Track.Exception(tag, e2);
                // Fallback so the user reaches the shell even when saving or switching pages
                // fails.
                Application.Current.MainPage = new AppShell();
            }
            
        }

        private void HandleFirstStoreSelectedEvent(Store store)
        {
            var tag = $"{this}.HandleFirstStoreSelectedEvent";
            try
            {
                // Only selections made during the first-ever launch are recorded; later taps
                // return early.
                if(store == null || !VersionTracking.IsFirstLaunchEver)
                {
                    return;
                }
                // Saves the selection time as DateTime ticks text under the InitialStoreSelected
                // key.
                Gateway.Instance.Storage.LocalDrive.SaveGeneralItem(CustomEvents.InitialStoreSelected, DateTime.Now.Ticks.ToString() ?? "");
                // The profile's store is updated and saved only when user data is loaded.
                if (Gateway.Instance.AppUser.Data != null) {
                    Gateway.Instance.AppUser.Data.StoreBkz = store.Bkz;
                    Gateway.Instance.AppUser.SaveChanges();
                }
            } catch(Exception innerEx)
            {
                Track.Exception(tag, innerEx);
            }
        }
    }
}
