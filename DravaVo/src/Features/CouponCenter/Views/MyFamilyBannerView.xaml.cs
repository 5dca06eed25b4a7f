/*
 * Code-behind for a XAML content view compiled at build time, adding no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.CouponCenter.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MyFamilyBannerView : ContentView
    {
        public MyFamilyBannerView()
        {
            // Builds the XAML-declared content; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
