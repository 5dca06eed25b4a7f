/*
 * Drives the store search on the onboarding screen: it finds a reference location and asks the
 * gateway for stores, then fills Stores with the results. Location comes from the device GPS
 * (RequestLocation), a caller-supplied point, or geocoding the search-bar text. Each request path
 * subscribes OnStoresReceived to StoresReceivedEvent before calling Gateway.Instance.Store. The
 * handler unsubscribes and computes each store's distance from CurrentLocation and its
 * opening-hours text on a background task. It then replaces Stores on the main thread. A press of
 * the search button sets isSearchRunning, which makes the next unfocus of the search bar skip its
 * own search.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EventBus;
using EventBus.Interfaces;
using DravaVo.Base;
using DravaVo.Base.ViewModels;
using DravaVo.Features.OnBoarding.Views;
using VelvaRia;
using VelvaRia.Events;
using VelvaRia.StoreInfo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Location = Xamarin.Essentials.Location;
using Math = System.Math;
using Permissions = Plugin.Permissions;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace DravaVo.Features.OnBoarding.ViewModels
{
	public class OnBoardingPageViewModel : ViewModelBase
	{
		private ObservableCollection<Store> _stores;
		/// <summary>
		/// Set by a search-button press and cleared by the next unfocus, which then returns without
		/// searching, so a press followed by focus loss runs only one query.
		/// </summary>
		private bool isSearchRunning;

		public ObservableCollection<Store> Stores
		{
			get => _stores;
			set => SetProperty(ref _stores, value);
		}

		/// <summary>
		/// Reference point for the store distances computed in OnStoresReceived; it is overwritten
		/// by RequestLocation, GetStoresViaLocation and both search actions.
		/// </summary>
		public Location CurrentLocation { get; set; }
		/// <summary>
		/// Holds only the latest subscription: each request overwrites it, and OnStoresReceived
		/// removes whatever it holds when a response arrives.
		/// </summary>
		private ISubscription<StoresReceivedEvent> StoresReceivedSub { get; set; }

		public OnBoardingPageViewModel()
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

		private void Initialize()
		{
			var tag = $"{this}.Initialize";
			try
			{
				Stores = new ObservableCollection<Store>();
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}

		#region DataService Functions

		/// <summary>
		/// Returns the device position, or null when the location service is unsupported or
		/// disabled, permission is refused, or any other error is caught.
		/// </summary>
		public async Task<Location> RequestLocation()
		{
			var tag = $"{this}.RequestLocation";

			try
			{
				var status = await Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Permissions.LocationPermission>();

				// Only Android asks through the plugin here; on other platforms a non-granted
				// plugin status falls through to the Xamarin.Essentials check below.
				if (status != Permissions.Abstractions.PermissionStatus.Granted && Device.RuntimePlatform == Device.Android)
				{
					await Task.Run(() =>
					{
						// The request runs on a worker thread and blocks there on .Result until
						// the user answers the permission prompt.
						status  = Permissions.CrossPermissions.Current.RequestPermissionAsync<Permissions.LocationPermission>().Result;
					});

					if (status != Permissions.Abstractions.PermissionStatus.Granted)
					{
						if (status == Permissions.Abstractions.PermissionStatus.Disabled)
						{
							throw new FeatureNotEnabledException("Feature is not enabled");
						}

						throw new PermissionException("Permission not given");
					}
				}

				// The status is checked a second time through Xamarin.Essentials, so Disabled and
				// Denied are turned into the same exceptions on every platform.
				var locPermStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
				if (locPermStatus == PermissionStatus.Disabled)
				{
					throw new FeatureNotEnabledException("Feature is not enabled");
				}

				if (locPermStatus == PermissionStatus.Denied)
				{
					throw new PermissionException("Permission not given");
				}

				// Medium accuracy with a three-second timeout, and the result is also kept in
				// CurrentLocation for the distance calculation.
				CurrentLocation = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(3)));
				return CurrentLocation;
			}
			catch (FeatureNotSupportedException ex)
			{
				// The three expected failures publish LocationRequestFailedEvent and log a
				// warning; any other exception is only tracked, and every failure ends in the null
				// return below.
				MessageBus.Instance.Publish(new LocationRequestFailedEvent(ex, true));
				Track.Warning(tag, ex.Message);
			}
			catch (FeatureNotEnabledException ex)
			{
				MessageBus.Instance.Publish(new LocationRequestFailedEvent(ex, true));
				Track.Warning(tag, ex.Message);
			}
			catch (PermissionException ex)
			{
				MessageBus.Instance.Publish(new LocationRequestFailedEvent(ex, true));
				Track.Warning(tag, ex.Message);
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}

			return null;
		}

		/// <summary>
		/// Method for getting the stores near the current location
		/// </summary>
		public void GetStoresNearMe()
		{
			var tag = $"{this}.GetStoresNearMe";
			try
			{
				if (CurrentLocation != null)
				{
					// Subscribing before issuing the request lets a response published straight
					// away still reach the handler; when CurrentLocation is null, nothing is
					// subscribed or requested.
					StoresReceivedSub = MessageBus.Instance.Subscribe<StoresReceivedEvent>(OnStoresReceived);

					// The radius is fixed at 50 here, while GetStoresViaLocation takes it from the
					// caller.
					Gateway.Instance.Store.GetStoresNearMe(CurrentLocation.Latitude, CurrentLocation.Longitude, 50);
				}
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}

		/// <summary>
		/// Method for getting all stores
		/// </summary>
		public void getAllStores()
		{
			var tag = $"{this}.getAllStores";
			try
			{
					StoresReceivedSub = MessageBus.Instance.Subscribe<StoresReceivedEvent>(OnStoresReceived);

					Gateway.Instance.Store.GetAllStores();
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}

		/// <summary>
		/// Method for getting the stores near a location with a certain radius
		/// </summary>
		/// <param name = "location">center of the search</param>
		/// <param name = "radius">search radius</param>
		public void GetStoresViaLocation(Location location, int radius)
		{
			var tag = $"{this}.GetStoresViaLocation";
			try
			{
				StoresReceivedSub = MessageBus.Instance.Subscribe<StoresReceivedEvent>(OnStoresReceived);

				// The search centre also becomes the distance reference for the stores that come
				// back.
				CurrentLocation = location;

				Gateway.Instance.Store.GetStoresNearMe(location.Latitude, location.Longitude, radius);
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}

		/// <summary>
		/// on stores received for refreshing
		/// </summary>
		/// <param name = "storesReceived"></param>
		public void OnStoresReceived(StoresReceivedEvent storesReceived)
		{
			var tag = $"{this}.OnStoresReceived";

			try
			{
				// Unsubscribing first makes each subscription serve a single response, even when
				// that response is null or empty.
				MessageBus.Instance.UnSubscribe(StoresReceivedSub);
				// An empty or missing result leaves the current Stores list unchanged.
				if (storesReceived is null || storesReceived.Stores.Count <= 0) return;
				var task = new Task(() =>
				{
					var storeList = storesReceived.Stores;

					foreach (var store in storeList)
					{
						if (CurrentLocation != null)
						{
							// Coordinates arrive as strings and are parsed with the invariant
							// culture, so "52.52" reads as 52.52 even on a device whose culture
							// uses a decimal comma.
							var storeLocation = new Location(double.Parse(store.Latitude, CultureInfo.InvariantCulture), double.Parse(store.Longitude, CultureInfo.InvariantCulture));

							// Kilometres rounded to two decimals; for example, 3.14159 km is
							// stored as 3.14.
							store.Distance = Math.Round(CurrentLocation.CalculateDistance(storeLocation, DistanceUnits.Kilometers), 2);
						}

						// Localized opening-hours texts are taken from the application resources
						// when present; otherwise the fixed German literals below are passed.
						if (Application.Current.Resources.Any() && Application.Current.Resources.ContainsKey("ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"))
						{
							store.SetCurrentDayOpeningHours((string)Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoOpenTillText"],
							                                (string)Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoOpenTillClosingText"],
							                                (string)Application.Current.Resources["ViewsFlyoutStoreInfoViewStoreInfoTodayClosedText"]);
						}
						else
						{
							store.SetCurrentDayOpeningHours("Heute bis", "Uhr geöffnet", "Heute geschlossen");
						}
					}

					// Stores is assigned on the main thread because bound views react to the
					// property change.
					Device.BeginInvokeOnMainThread(() =>
					{
						Stores = new ObservableCollection<Store>();
						Stores = storeList;
					});
				});

				task.Start();
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}
		#endregion

		#region ICommands

		public ICommand SearchButtonUnfocusedCommand => new Command<EventParameterObject>((eventParameterObject) => SearchButtonUnfocusedCommandAction(eventParameterObject));

		private async void SearchButtonUnfocusedCommandAction(EventParameterObject eventParameterObject)
		{
			var tag = $"{this}.SearchButtonUnfocusedCommandAction";

			try
			{
				if (isSearchRunning)
				{
					isSearchRunning = false;
					return;
				}

				var searchBar = eventParameterObject.Sender as SearchBar;

				if (searchBar is null) return;

				var searchText = searchBar.Text;
				if (string.IsNullOrEmpty(searchText)) return;

				StoresReceivedSub = MessageBus.Instance.Subscribe<StoresReceivedEvent>(OnStoresReceived);

				// The text is geocoded with ", Germany" appended, so "Berlin" is looked up as
				// "Berlin, Germany". CurrentLocation changes only when a match is found.
				var locations = await Geocoding.GetLocationsAsync(searchText + ", Germany");
				if (locations != null && locations.Count() > 0)
				{
					CurrentLocation = locations.First();
				}

				// The store query uses the raw text, not the geocoded point, and it runs whether
				// or not geocoding found anything.
				Gateway.Instance.Store.GetStoresNearMe(searchText, 50);
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}

		public ICommand SearchButtonPressedCommand => new Command<string>((text) => SearchButtonPressedCommandAction(text));

		public async void SearchButtonPressedCommandAction(string text)
		{
			var tag = $"{this}.SearchButtonPressedCommandAction";

			try
			{
				// The flag is set even for empty text, so the unfocus that follows is still
				// swallowed.
				isSearchRunning = true;

				if (string.IsNullOrEmpty(text)) return;

				StoresReceivedSub = MessageBus.Instance.Subscribe<StoresReceivedEvent>(OnStoresReceived);

				var locations = await Geocoding.GetLocationsAsync(text + ", Germany");

				// Unlike the unfocus path, the store query is sent only when geocoding returns at
				// least one location.
				if (locations != null && locations.Count() > 0)
				{
					Gateway.Instance.Store.GetStoresNearMe(text, 50);

					CurrentLocation = locations.FirstOrDefault();
				}
			}
			catch (Exception ex)
			{
				Track.Exception(tag, ex);
			}
		}
		#endregion
	}
}
