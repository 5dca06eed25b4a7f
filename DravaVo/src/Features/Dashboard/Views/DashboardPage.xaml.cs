/*
 * Drives the dashboard page's lifecycle: the constructor marks the shell title view as the
 * dashboard variant, OnAppearing subscribes to connectivity changes, hands off to the view model,
 * logs analytics and a startup-complete message and picks a background, and OnDisappearing removes
 * the subscription. The back button is intercepted to ask before closing the app. Each handler
 * catches exceptions and reports them through VelvaRia.Track instead of letting them reach the
 * framework.
 */
using System;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DravaVo.Base.Views;
using QualaLia;
using EventBus;
using VelvaRia.Events;
using DravaVo.Features.Dashboard.ViewModels;

namespace DravaVo.Features.Dashboard.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : DravaVo.Base.Views.BaseContentPage
    {

        public DashboardPage()
        {
            InitializeComponent();
            UpdateTitleView();
        }

        protected void UpdateTitleView()
		{
			try
			{
				// If no title view is set, or it is another type, the cast yields null and the
				// next line throws, which the catch records.
				var titleView = Shell.GetTitleView(this) as DravaVo.Base.Views.CustomTitleView;

				titleView.IsDashboard = true;
				titleView.ShowDefault = false;
				Shell.SetTitleView(this, titleView);
			}
			catch (Exception exc)
			{
				VelvaRia.Track.Exception($"{this}.UpdateTitleView", exc);
			}
		}

        protected override void OnAppearing()
        {
			try
			{
				base.OnAppearing();
				// Connectivity.ConnectivityChanged is a static event, so this subscription must be
				// paired with the removal in OnDisappearing or the page stays referenced after it
				// leaves. It is made before the view model check, so it also happens when that
				// check returns early.
				Connectivity.ConnectivityChanged += OnConnectivityChangedDashboard;

				var viewModel = BindingContext as DashboardPageViewModel;

				if (viewModel is null)
				{
					return;
				}

				viewModel.OnAppearing();
				TortaRex.Analytics.Instance.OnScreenView(GetType().Name, null);
				MessageBus.Instance.Publish<AppLifecycleEventStartupComplete>(new AppLifecycleEventStartupComplete("dashboard", false));

				var random = new Random();
				// Next(3) yields 0, 1 or 2, and 0 lands in the default branch.
				switch (random.Next(3))
				{

					case 1:
						TeaserGridBackgroundImage.Source = ImageSource.FromFile("bg_waterblue.png");
						break;
					case 2:
						TeaserGridBackgroundImage.Source = ImageSource.FromFile("bg_limegreen.png");
						break;
					case 3:
						TeaserGridBackgroundImage.Source = ImageSource.FromFile("bg_grapered.png");
						break;
					default:
						TeaserGridBackgroundImage.Source = ImageSource.FromFile("bg_grapered.png");
						break;

				}
				BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["OffWhiteColor"];
			}
			catch (Exception exc)
			{
				VelvaRia.Track.Exception($"{this}.OnAppearing", exc);
			}
        }

        protected override void OnDisappearing()
        {
			try
			{
				base.OnDisappearing();
				Connectivity.ConnectivityChanged -= OnConnectivityChangedDashboard;
				TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name, null);
			}
			catch (Exception exc)
			{
				VelvaRia.Track.Exception($"{this}.OnDisappearing", exc);
			}
        }

		protected override bool OnBackButtonPressed()
        {
			try
			{
				// The alert is awaited on the main thread while the method returns at once, so the
				// press is consumed and the app closes only after the user picks the yes answer.
				Device.BeginInvokeOnMainThread(async () =>
				{
					var result =
					await DisplayAlert((string)Xamarin.Forms.Application.Current.Resources["ViewsDashboardCloseAppPromptTitle"],
					"",
					(string)Xamarin.Forms.Application.Current.Resources["ViewsDashboardCloseAppPromptAnswerYes"],
					(string)Xamarin.Forms.Application.Current.Resources["ViewsDashboardCloseAppPromptAnswerNo"]);
					if (result)
					{
						DependencyService.Get<ICloseApplication>().CloseApplication();
					}
				});

				return true;
			}
			catch (Exception exc)
			{
				VelvaRia.Track.Exception($"{this}.OnBackButtonPressed", exc);
				// Returning false lets the platform perform its normal back navigation when the
				// prompt could not be scheduled.
				return false;
			}
        }

		private void OnConnectivityChangedDashboard(object sender, ConnectivityChangedEventArgs e)
		{
			var methodName = $"{this}.OnConnectivtyChanged";
			try
			{
				// Only a change to full internet access acts, and other states leave the shell
				// color as it is. The event can arrive off the UI thread, so the color change is
				// sent to the main thread.
				if (e.NetworkAccess == NetworkAccess.Internet)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Shell.SetBackgroundColor(this, (Color)Xamarin.Forms.Application.Current.Resources["OffWhiteColor"]);
					});
				}
			}
			catch (Exception exc)
			{
				VelvaRia.Track.Exception(methodName, exc);
			}
		}
    }
}
