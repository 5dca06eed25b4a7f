/*
 * Sets the font sizes of the view's title and check-now labels once, at construction, choosing one
 * of three size pairs from the main display's pixel dimensions.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Payback.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PaybackEweRenewView : ContentView
  {
    public PaybackEweRenewView()
    {
      // Must run first so the named labels exist before their sizes are set.
      InitializeComponent();

      DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;

      double width = displayInfo.Width;       // width in pixels
      double height = displayInfo.Height;     // height in pixels
         
      // Both limits must hold: 750x1334 gives 24/22, while 1080x2340 falls through to the next
      // branch.
      if (height <= 1334 && width <= 750)
      {
                    //iPhone 6
        PaybackEweRenewTitleLabel.FontSize = 24;
        PaybackEweRenewCheckNowLabel.FontSize = 22;
      }
      else if (height <= 2340 && width <= 1080)
      {
                    //iPhone 13 mini
        PaybackEweRenewTitleLabel.FontSize = 28;
        PaybackEweRenewCheckNowLabel.FontSize = 24;
      }
      else
      {
                    //iPhone 13
        PaybackEweRenewTitleLabel.FontSize = 30;
        PaybackEweRenewCheckNowLabel.FontSize = 26;
      }
    }
  }
}
