/*
 * Sizes the title label's font once at construction, picking 18, 20 or 22 from the main display's
 * pixel dimensions.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Payback.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaybackRevokeTokenView : ContentView
    {
        public PaybackRevokeTokenView()
        {
            // This must run first, or the title label field is still null when its font size is
            // set.
            InitializeComponent();
            
            var displayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            var width = displayInfo.Width;
            var height = displayInfo.Height;
            
            // Both bounds must hold: 750x1334 gets 18, while 1080x1334 fails on width and falls to
            // the next branch.
            if (height <= 1334 && width <= 750) // iPhone 6, dimension 375 x 667 avengo il DPI 2.0
            {
                PaybackRevokeTokenTitleLabel.FontSize = 18;
            }
            else if (height <= 2340 && width <= 1080) // iPhone X, dimension 375 x 812 avendo il DPI 3.0
            {
                PaybackRevokeTokenTitleLabel.FontSize = 20;
            }
            else // All the others
            {
                // Any screen past either bound lands here, e.g. 1125x2436 gets 22.
                PaybackRevokeTokenTitleLabel.FontSize = 22;
            }
        }
    }
}
