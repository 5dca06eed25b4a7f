/*
 * Shows one shopping list and opens the barcode scanner from it. On appearing, a one-shot 100 ms
 * timer rebinds the view model to the gateway collection entry whose name matches the list passed
 * in, and records a screen view. On disappearing, it drops the close-menu subscription and the
 * view model's events, unless the scanner was just opened. The barcode tap publishes a close-menu
 * event, checks camera permission for each platform, and pushes the scanner modal only once
 * permission is granted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EventBus;
using EventBus.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TortaRex;
using DravaVo.Base.Views;
using DravaVo.Features.BarcodeScanner.Views;
using DravaVo.Features.ShoppingList.ViewModels;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.ShoppingList;
using VelvaRia.ShoppingList.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.ShoppingList.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShoppingListPage : BaseContentPage
	{
		private ShoppingListModel _shoppingList { get; set; }
		private ShoppingListPageViewModel _viewModel { get; set; }
		private ISubscription<CloseMenuItemEvent> CloseMenuItemSub;
		/// <summary>
		/// Set just before the scanner is pushed. OnDisappearing reads it and then clears it, and
		/// OnAppearing also clears it.
		/// </summary>
		private bool IsBarcodeTapped = false;

		public ShoppingListPage (ShoppingListModel shoppingList)
		{
			InitializeComponent();
			_shoppingList = shoppingList;
		}

		public void OnAppearing(object sender, EventArgs e)
		{
			string TAG = $"{this}.OnAppearing";
			try
			{
				OnAppearing();
				IsBarcodeTapped = false;
				_viewModel = this.BindingContext as ShoppingListPageViewModel;
				// If the binding context is not this view model type, no timer is scheduled.
				if (_viewModel == null){return;}

				Device.StartTimer(TimeSpan.FromMilliseconds(100), ()=> {

					// The list is looked up again by name so the view model shows the current
					// collection entry; if no name matches, the callback stops without changing
					// the view model.
					var currentShoppingList = Gateway.Instance.ShoppingList.ShoppingListCollection.Where(x => x.Name.Equals(_shoppingList.Name)).FirstOrDefault();
					if (currentShoppingList == null) { return false; }
					_viewModel.ShoppingList = currentShoppingList;

					// A null CompletedEntries gives a null count, which compares as false, so the
					// flag becomes false.
					_viewModel.IsAnyProductCompleted = _viewModel.ShoppingList.CompletedEntries?.Count > 0 ? true : false;

					var ViewSingleProductTGR = new TapGestureRecognizer();
					Content.GestureRecognizers.Add(ViewSingleProductTGR);

					Analytics.Instance.OnScreenView(GetType().Name);

					// Returning false stops the timer, so this callback runs once for each
					// appearance.
					return false;
				});
			}
			catch (Exception ex)
			{
				Track.Exception(TAG, ex);
			}
		}

		public void OnDisappearing(object sender, EventArgs e)
		{
			string TAG = $"{this}.OnDisappearing";
			try
			{
				if (!IsBarcodeTapped)
				{
					MessageBus.Instance.UnSubscribe(CloseMenuItemSub);
					_viewModel.UnsubscribeEvents();
				}
				// Clearing the flag here means the next disappearance that is not caused by the
				// scanner unsubscribes as usual.
				IsBarcodeTapped = false;

				Analytics.Instance.OnNavigateFrom(GetType().Name);
			}
			catch (Exception ex)
			{
				Track.Exception(TAG, ex);
			}
		}

		public async void OnBarcodeScannerIconTapped(object sender, EventArgs e)
		{
			string TAG = $"{this}.OnBarcodeScannerIconTapped";

			try
			{
				MessageBus.Instance.Publish(new CloseMenuItemEvent(true));

				var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
				if (status != PermissionStatus.Granted)
				{
					// On Android, the permission is requested whenever it is not granted. The
					// blocking `.Result` runs on a worker thread, not the UI thread.
					if (Device.RuntimePlatform == "Android")
					{
						await Task.Run(() =>
						{
							status = CrossPermissions.Current.RequestPermissionAsync<CameraPermission>().Result;
						});
					}

					if (Device.RuntimePlatform == "iOS")
					{
						// On iOS, the system request is made only while the status is still
						// Unknown.
						if (status == PermissionStatus.Unknown)
						{
							await Task.Run(() =>
							{
								 status = CrossPermissions.Current.RequestPermissionAsync<CameraPermission>().Result;
							});
						}
						// If permission was already decided, we first show an info prompt and then open the app settings on request.
						else if (await DisplayAlert((string)Application.Current.Resources["ViewsShoppingListPageBarcodeCameraPermissionPromptTitle"], (string)Application.Current.Resources["ViewsShoppingListPageBarcodeCameraPermissionPromptMessage"], (string)Application.Current.Resources["ViewsShoppingListPageBarcodeCameraPermissionPromptAnswerSettings"], (string)Application.Current.Resources["ViewsShoppingListPageBarcodeCameraPermissionPromptAnswerCancel"]))
						{
							CrossPermissions.Current.OpenAppSettings();
						}
					}
				}

				// After a request is refused, or after the settings prompt, the status stays not
				// granted, so nothing is pushed.
				if (status == PermissionStatus.Granted)
				{
					// Set before the push so that the disappearance caused by the modal keeps the
					// subscriptions in place.
					IsBarcodeTapped = true;
					Analytics.Instance.OnNavigateTo("BarcodescannerPage");
					await Shell.Current.Navigation.PushModalAsync(new BarcodeScannerPage(_shoppingList.Name));
				}
			}
			catch (Exception ex)
			{
				Track.Exception(TAG, ex);
			}
		}
	}
}
