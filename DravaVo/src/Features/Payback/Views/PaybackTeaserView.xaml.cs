/*
 * Picks the teaser label's font size once, when the view is built, from the main display's pixel
 * size.
 */
using DravaVo.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Payback.Views {
  public partial class PaybackTeaserView : ContentView {
    public PaybackTeaserView() {
      InitializeComponent();

      DisplayInfo display = DeviceDisplay.MainDisplayInfo;
      var screenWidth = display.Width;
      var screenHeight = display.Height;
      
      // Both dimensions must fit a tier, so a 1080x1920 screen misses the first tier but gets 18
      // here.
      if (screenHeight <= 1334 && screenWidth <= 750) {
        PaybackTeaserLabel.FontSize = 16;
      }
      else if (screenHeight <= 2340 && screenWidth <= 1080) {
        PaybackTeaserLabel.FontSize = 18;
      }
      else {
        PaybackTeaserLabel.FontSize = 20;
      }
    }
  }
}
