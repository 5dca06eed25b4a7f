/*
 * Renders one FeedItem bound as this Xamarin.Forms view's BindingContext. Whenever the context
 * changes, it first loads the item's image into two image views, then picks the title font and
 * size, fills the share button's title, text, subject and reference, and colours the three text
 * labels from application resources. UpdateImageSource is public, so it can also be called on its
 * own to reload the image. A context that is not a FeedItem leaves everything as it was.
 */
using System;
using VelreVel.AppBackend.Model;
using DravaVo.Base;
using DravaVo.Features.Dashboard.ViewModels;
using Xamarin.Forms;

namespace DravaVo.Features.Dashboard.Views
{
    public partial class FeedItemView : ContentView
    {
        /// <summary>
        /// Both image views start with the placeholder file, so they show something before any
        /// bound item supplies an image URL.
        /// </summary>
        public FeedItemView()
        {
            InitializeComponent();

            FeedItemImageView1.Source = ImageSource.FromFile("placeholder_error.png");
            FeedItemImageView2.Source = ImageSource.FromFile("placeholder_error.png");
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The image reload runs before the FeedItem check here because UpdateImageSource does
            // its own null check and returns early.
            UpdateImageSource();

            var _feedItem = BindingContext as FeedItem;
            if (_feedItem == null)
            {
                return;
            }

            // A non-empty title wins: it sets the title font and size and builds the share text
            // from title, text and annotation. Otherwise a non-empty text alone fills the share
            // fields. If both are empty, the share button keeps whatever values it already had.
            if (!String.IsNullOrEmpty(_feedItem.FeedItemTitle))
            {
                switch (_feedItem.FeedItemTitleFont)
                {
                    case TeaserFont.Headline:
                        FeedItemTitleLabel.FontFamily = "ProBold";
                        break;
                    case TeaserFont.Signature:
                        FeedItemTitleLabel.FontFamily = "PaybackRegular";
                        break;
                    case TeaserFont.SignPainter:
                        FeedItemTitleLabel.FontFamily = "SignPainter";
                        break;
                    default:
                        FeedItemTitleLabel.FontFamily = "ProBold";
                        break;
                }

                if (_feedItem.FeedItemTitleFont == TeaserFont.SignPainter)
                {
                    // The size is cast to int before scaling, so a size of 20 gives 30 for this
                    // font, while the other fonts use the cast value unchanged.
                    FeedItemTitleLabel.FontSize = (int)(_feedItem.FeedItemTitleSize) * 1.5;
                }
                else
                {
                    FeedItemTitleLabel.FontSize = (int)(_feedItem.FeedItemTitleSize);
                }

				ShareTeaserButton.Title = _feedItem.FeedItemTitle;
				// Parts are joined with the platform newline, and a fixed link always comes last;
				// null text or annotation become empty lines.
				ShareTeaserButton.Text = _feedItem.FeedItemTitle + System.Environment.NewLine + _feedItem.FeedItemText + System.Environment.NewLine + _feedItem.FeedItemAnnotation + System.Environment.NewLine + "https://share.example/app";
				ShareTeaserButton.Subject = _feedItem.FeedItemTitle;
				ShareTeaserButton.Reference = _feedItem.Id;
            }
            else if (!String.IsNullOrEmpty(_feedItem.FeedItemText))
            {
				ShareTeaserButton.Title = _feedItem.FeedItemText;
				ShareTeaserButton.Text = _feedItem.FeedItemText + System.Environment.NewLine + "https://share.example/app";
				ShareTeaserButton.Subject = _feedItem.FeedItemText;
				ShareTeaserButton.Reference = _feedItem.Id;
            }

            // All three labels get the same colour resource; any value not listed falls back to
            // the same dark colour as Grey.
            switch (_feedItem.FeedItemFontColor)
            {
                case TeaserFontColor.Grey:
                    FeedItemTitleLabel.TextColor = (Color)Application.Current.Resources["TeaserDarkFontColor"];
                    FeedItemTextLabel.TextColor = (Color)Application.Current.Resources["TeaserDarkFontColor"];
                    FeedItemAnnotationLabel.TextColor = (Color)Application.Current.Resources["TeaserDarkFontColor"];
                    break;
                case TeaserFontColor.White:
                    FeedItemTitleLabel.TextColor = (Color)Application.Current.Resources["WhiteColor"];
                    FeedItemTextLabel.TextColor = (Color)Application.Current.Resources["WhiteColor"];
                    FeedItemAnnotationLabel.TextColor = (Color)Application.Current.Resources["WhiteColor"];
                    break;
                case TeaserFontColor.Orange:
                    FeedItemTitleLabel.TextColor = (Color)Application.Current.Resources["PrimaryColor"];
                    FeedItemTextLabel.TextColor = (Color)Application.Current.Resources["PrimaryColor"];
                    FeedItemAnnotationLabel.TextColor = (Color)Application.Current.Resources["PrimaryColor"];
                    break;
                case TeaserFontColor.Blue:
                    FeedItemTitleLabel.TextColor = (Color)Application.Current.Resources["PaybackBlue"];
                    FeedItemTextLabel.TextColor = (Color)Application.Current.Resources["PaybackBlue"];
                    FeedItemAnnotationLabel.TextColor = (Color)Application.Current.Resources["PaybackBlue"];
                    break;
                default:
                    FeedItemTitleLabel.TextColor = (Color)Application.Current.Resources["TeaserDarkFontColor"];
                    FeedItemTextLabel.TextColor = (Color)Application.Current.Resources["TeaserDarkFontColor"];
                    FeedItemAnnotationLabel.TextColor = (Color)Application.Current.Resources["TeaserDarkFontColor"];
                    break;
            }

            // überlagert Farbeinstellung wenn Signature selektiert
            if (_feedItem.FeedItemTitleFont == TeaserFont.Signature)
            {
                FeedItemTitleLabel.TextColor = (Color)Application.Current.Resources["PaybackBlue"];
            }
        }

		/// <summary>
		/// Shows the placeholder when the URL is null or empty; otherwise one UriImageSource is
		/// built and shared by both image views.
		/// </summary>
		public void UpdateImageSource() 
		{
			var _feedItem = BindingContext as FeedItem;
			if (_feedItem == null)
			{
				return;
			}
			
			if (String.IsNullOrEmpty(_feedItem.FeedItemImageUrl))
			{
				FeedItemImageView1.Source = ImageSource.FromFile("placeholder_error.png");
				FeedItemImageView2.Source = ImageSource.FromFile("placeholder_error.png");
			}
			else
			{
				var _url = _feedItem.FeedItemImageUrl;
				if (_url.StartsWith("http://"))
				{
					_url = _url.Replace("http://", "https://");
				}

				// new Uri throws for a string that is not a valid absolute URI; downloaded images
				// stay cached for five days.
				var _uriImageSource = new UriImageSource
				{
					Uri = new Uri(_url),
					CachingEnabled = true,
					CacheValidity = new TimeSpan(5,0,0,0)
				};

				FeedItemImageView1.Source = _uriImageSource;
				FeedItemImageView2.Source = _uriImageSource;

			}
		}
    }
}
