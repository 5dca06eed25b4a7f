/*
 * Page that shows one image whose URL arrives URL-encoded in the "image" navigation query
 * parameter, and reports when the screen is shown or left to analytics.
 */
using DravaVo.Base.Views;
using VelvaRia;
using TortaRex;
using System;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extensions;

namespace DravaVo.Features.ImageGallery.Views
{
	[QueryProperty(nameof(Image), "image")]

	public partial class ImageGalleryPage : BaseContentPage
	{
		private string _image;

		public string Image
		{
			get
			{
				return _image;
			}
			set
			{
				// Decodes the query value and loads it as the image source; the backing field is
				// not set, and new Uri throws on an invalid or relative string.
				ImageControl.Source = ImageSource.FromUri(new System.Uri(HttpUtility.UrlDecode(value)));
			}
		}

		public ImageGalleryPage ()
		{
			var methodName = $"{this}.ctor";
			try
			{
				// The page is its own binding context, and errors during XAML loading are logged
				// instead of thrown.
				BindingContext = this;
				InitializeComponent ();				
			}
			catch (Exception ex)
			{
				Track.Exception(methodName, ex);
			}
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Analytics.Instance.OnScreenView(GetType().Name, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Analytics.Instance.OnNavigateFrom(GetType().Name, null);
        }
    }
}
