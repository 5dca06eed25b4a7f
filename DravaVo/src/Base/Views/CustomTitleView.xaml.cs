/*
 * A Xamarin.Forms title-bar view that exposes bindable properties for title text, a title image
 * and logo, image size and colour, and a dashboard/default switch. SetupImageSize gives a set
 * title image a 25 by 25 size when no height has been given. OnTitleViewGridPropertyChanged waits
 * until TitleViewGrid has a positive width, detaches itself, and sizes TitleViewBox to fill the
 * rest of the screen width. Each method reports exceptions to Track.Exception under a
 * "view.method" header instead of throwing.
 */
using System;
using VelvaRia;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Base.Views {
	public partial class CustomTitleView : ContentView {
		public static readonly BindableProperty TitleImageProperty = BindableProperty.Create(nameof(TitleImage), typeof(string), typeof(CustomTitleView));
		public static readonly BindableProperty TitleLogoImageProperty = BindableProperty.Create(nameof(TitleLogoImage), typeof(string), typeof(CustomTitleView));
		public static readonly BindableProperty TitleImageHeightProperty = BindableProperty.Create(nameof(TitleImageHeight), typeof(double), typeof(CustomTitleView));
		public static readonly BindableProperty TitleImageWidthProperty = BindableProperty.Create(nameof(TitleImageWidth), typeof(double), typeof(CustomTitleView));
		public static readonly BindableProperty TitleImageColorProperty = BindableProperty.Create(nameof(TitleImageColor), typeof(Color), typeof(CustomTitleView), Color.Transparent);
		public static readonly BindableProperty LogoImageTranslationProperty = BindableProperty.Create(nameof(LogoImageTranslation), typeof(double), typeof(CustomTitleView), 0.0);
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(CustomTitleView));
		public static readonly BindableProperty IsDashboardProperty = BindableProperty.Create(nameof(IsDashboard), typeof(bool), typeof(CustomTitleView), false);
		/// <summary>
		/// Defaults to true, so the default content is shown unless IsDashboard is set.
		/// </summary>
		public static readonly BindableProperty ShowDefaultProperty = BindableProperty.Create(nameof(ShowDefault), typeof(bool), typeof(CustomTitleView), true);

		public double TitleImageHeight {
			get => (double) GetValue(TitleImageHeightProperty);
			set => SetValue(TitleImageHeightProperty, value);
		}
		public double TitleImageWidth {
			get => (double) GetValue(TitleImageWidthProperty);
			set => SetValue(TitleImageWidthProperty, value);
		}
		public Color TitleImageColor {
			get => (Color) GetValue(TitleImageColorProperty);
			set => SetValue(TitleImageColorProperty, value);
		}
		public string TitleImage {
			get => (string) GetValue(TitleImageProperty);
			set => SetValue(TitleImageProperty, value);
		}
		public string TitleLogoImage {
			get => (string) GetValue(TitleLogoImageProperty);
			set => SetValue(TitleLogoImageProperty, value);
		}
		public double LogoImageTranslation {
			get => (double) GetValue(LogoImageTranslationProperty);
			set => SetValue(LogoImageTranslationProperty, value);
		}
		public string Title {
			get => (string) GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}
		public bool IsDashboard {
			get => (bool) GetValue(IsDashboardProperty);
			// Only assignments through this property keep ShowDefault as the inverse of
			// IsDashboard; a value set on IsDashboardProperty directly, as bindings do, leaves
			// ShowDefault unchanged.
			set {
				SetValue(IsDashboardProperty, value);
				ShowDefault = !value;
			}
		}
		public bool ShowDefault {
			get => (bool) GetValue(ShowDefaultProperty);
			set => SetValue(ShowDefaultProperty, value);
		}
		public CustomTitleView() {
			InitializeComponent();
		}

		/// <summary>
		/// Does nothing when TitleImage is null, empty or whitespace.
		/// </summary>
		public void SetupImageSize() {
			var logHeader = this + ".SetupImageSize";
			try {

				if (string.IsNullOrWhiteSpace(TitleImage)) {
					return;
					}
				// A height of 0 counts as unset and replaces both height and width, discarding any
				// width already given; a nonzero height leaves the width untouched.
				if (TitleImageHeight == 0) {
					TitleImageHeight = 25;
					TitleImageWidth = 25;
					}
				} catch (Exception e) {
				Track.Exception(logHeader, e);
				}
			}

		public void OnTitleViewGridPropertyChanged(object sender, System.EventArgs e) {
			var logHeader = this + ".OnTitleViewGridPropertyChanged";
			try {

				// Width stays non-positive until layout, so only the first change after the grid
				// gets a real width acts, and the handler then unsubscribes so later changes
				// cannot resize the box again.
				if (TitleViewGrid.Width > 0) {
					TitleViewGrid.PropertyChanged -= OnTitleViewGridPropertyChanged;
					// Screen width in device-independent units minus the grid width, e.g. 1080 px
					// / 2.75 density ≈ 392.7, minus a grid of 300 gives ≈ 92.7.
					var delta = (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density) - TitleViewGrid.Width;
					SetTitleViewBox(delta);
					}
				} catch (Exception ex) {
				Track.Exception(logHeader, ex);
				}
			}

		private void SetTitleViewBox(double width) {
			var logHeader = this + ".SetTitleViewBox";
			try {

				TitleViewBox.WidthRequest = width;
				TitleViewBox.HorizontalOptions = LayoutOptions.EndAndExpand;
			} catch (Exception e) {
				Track.Exception(logHeader, e);
				}
			}

		}
	}
