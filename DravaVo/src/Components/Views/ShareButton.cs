using System;
using VelvaRia;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extensions.Svg;

namespace DravaVo.Components.Views
{
    /// <summary>
    /// Share icon of the product and teaser cards: a tap hands Title, Text and Subject to the system's share sheet.
    /// Reference names the shared item (product or teaser id).
    /// </summary>
    public class ShareButton : ContentView
    {
        public string Subject { get; set; }

        public string Text { get; set; }

        public string Title { get; set; }

        public string Reference { get; set; }

        public ShareButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += OnShareTapped;
            Content = new SvgImage { Source = "share.svg", TintColor = Color.Black, WidthRequest = 27, HeightRequest = 27 };
            GestureRecognizers.Add(tap);
        }

        public async void OnShareTapped(object sender, EventArgs e)
        {
            string tag = $"{this}.OnShareTapped";
            try
            {
                if (string.IsNullOrEmpty(Text))
                {
                    return;
                }
                await Share.RequestAsync(new ShareTextRequest { Title = Title, Text = Text, Subject = Subject });
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
