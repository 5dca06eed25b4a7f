/*
 * Displays one advertisement model in a Xamarin.Forms view. Both image views show the same
 * picture, loaded from the model's URL, and the title's font and size and all three labels' text
 * colors are set from the model's font and color enums. OnBindingContextChanged drives both the
 * image and the styling. UpdateImageSource is public, so it can also be called on its own to
 * reload the image from the current context.
 */
using VelreVel.AppBackend.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Advertisements.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvertisementView : ContentView
    {
        public AdvertisementView()
        {
            InitializeComponent();
            // Placeholders are set here because no binding context exists yet, so both images show
            // something before any model arrives.
            this.ImageView1.Source = ImageSource.FromFile("placeholder_error.png");
            this.ImageView2.Source = ImageSource.FromFile("placeholder_error.png");
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // This runs before the type check, so a null or non-advertisement context still resets
            // both images to the placeholder.
            this.UpdateImageSource();

            // The exact type comparison means a subclass instance skips all styling, while
            // UpdateImageSource's as-cast still accepts it.
            if (this.BindingContext?.GetType() == typeof(AdvertisementModel))
            {
                var context = this.BindingContext as AdvertisementModel;

                // With an empty title, font family and size are left untouched and keep whatever a
                // previous binding set.
                if (!string.IsNullOrEmpty(context.Title))
                {
                    if (context.TitleFont == TeaserFont.Default)
                    {
                        this.TitleLabel.FontFamily = "ProBold";
                    }
                    else if (context.TitleFont == TeaserFont.Payback)
                    {
                        this.TitleLabel.FontFamily = "PaybackRegular";
                    }
                    else if (context.TitleFont == TeaserFont.SignPainter)
                    {
                        this.TitleLabel.FontFamily = "SignPainter";
                    }
                    else
                    {
                        this.TitleLabel.FontFamily = "ProBold";
                    }

                    if (context.TitleFont == TeaserFont.SignPainter)
                    {
                        // SignPainter is scaled after the integer cast: a TitleSize whose integer
                        // value is 20 gives a font size of 30.
                        this.TitleLabel.FontSize = (int)context.TitleSize * 1.5;
                    }
                    else
                    {
                        this.TitleLabel.FontSize = (int)context.TitleSize;
                    } 
                }
                // Colors apply whether or not there is a title, and any unlisted value falls back
                // to the dark color.
                if (context.FontColor == TeaserFontColor.Dark)
                {
                    this.TitleLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TeaserDarkFontColor"];
                    this.TextLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TeaserDarkFontColor"];
                    this.AnnotationLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TeaserDarkFontColor"];
                }
                else if(context.FontColor == TeaserFontColor.White)
                {
                    this.TitleLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["WhiteColor"];
                    this.TextLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["WhiteColor"];
                    this.AnnotationLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["WhiteColor"];
                }
                else
                {
                    this.TitleLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TeaserDarkFontColor"];
                    this.TextLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TeaserDarkFontColor"];
                    this.AnnotationLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TeaserDarkFontColor"];
                }     
                
                // Special case for Payback font
                if (context.TitleFont == TeaserFont.Payback)
                {
                    this.TitleLabel.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["PaybackBlue"];
                }
            }
        }

        public void UpdateImageSource()
        {
            var context = this.BindingContext as AdvertisementModel;

            if (context == null || string.IsNullOrEmpty(context.ImageUrl))
            {
                this.ImageView1.Source = ImageSource.FromFile("placeholder_error.png");
                this.ImageView2.Source = ImageSource.FromFile("placeholder_error.png");
                return;
            }

            string uriString = context.ImageUrl;
            if (uriString.StartsWith("http://"))
                uriString = uriString.Replace("http://", "https://");

            // One UriImageSource instance is shared by both views and cached for five days; a
            // malformed URL makes the Uri constructor throw.
            this.ImageView1.Source = this.ImageView2.Source = new UriImageSource
            {
                Uri = new Uri(uriString),
                CachingEnabled = true,
                CacheValidity = new TimeSpan(5, 0, 0, 0),
            };
        }
    }
}
