/*
 * Content page built from compiled XAML whose code only reports its runtime type name to
 * Analytics.Instance: a screen view when it appears, and navigation away when it disappears.
 */
using TortaRex;
using DravaVo.Base.Views;
using DravaVo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Alerts.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MandatoryUpdatePage : BaseContentPage
    {
        public MandatoryUpdatePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // GetType().Name yields the runtime class name, so a page derived from this one
            // reports its own name.
            Analytics.Instance.OnScreenView(this.GetType().Name, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Analytics.Instance.OnNavigateFrom(this.GetType().Name, null);
        }
    }
}
