/*
 * Resets the view model's create-in-progress flag each time the page appears, reports screen views
 * and departures to analytics, and replaces the hardware back action with a jump to the dashboard.
 */
using System;
using TortaRex;
using DravaVo.Base.Views;
using DravaVo.Features.ShoppingList.ViewModels;
using VelvaRia;
using Xamarin.Forms;

namespace DravaVo.Features.ShoppingList.Views
{
	public partial class ShoppingListOverviewPage : BaseContentPage
	{
		#region INSTANCE

		public ShoppingListOverviewPage()
		{
			InitializeComponent();
			Console.WriteLine(Title);
		}

		#endregion

		#region BACKEND

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var viewModel = BindingContext as ShoppingListOverviewPageViewModel;
            // Without this view model as binding context the method returns here, so the
            // screen-view analytics call is skipped as well.
            if (viewModel == null) return;
            viewModel.CreateShoppingListIsRunning = false;
            
            Analytics.Instance.OnScreenView(GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Analytics.Instance.OnNavigateFrom(GetType().Name);
        }
		#endregion

		#region INHERITED

        protected override bool OnBackButtonPressed()
        {
            string methodName = $"{this}.{nameof(this.OnBackButtonPressed)}";
            try
            {
                base.OnBackButtonPressed();
                
                Analytics.Instance.OnNavigateTo("DashboardPage");
                // The "//" prefix makes this an absolute Shell route; returning true marks the
                // back press as handled, so no default pop happens.
                Shell.Current.GoToAsync("//DashboardPage");
                return true;
            }
            catch (Exception e)
            {
                Track.Exception(methodName, e);
                // Returning false lets the platform's default back handling proceed.
                return false;
            }
        }
		#endregion
	}
}
