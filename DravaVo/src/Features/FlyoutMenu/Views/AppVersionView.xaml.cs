/*
 * Displays the running app's version and build number in a label that is filled once, when the
 * view is constructed.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.FlyoutMenu.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppVersionView : ContentView
    {
        public AppVersionView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which creates AppVersionLabel; for example, version
            // 1.2 with build 34 shows "App Ver. 1.2 (34)".
            AppVersionLabel.Text = $"App Ver. {AppInfo.VersionString} ({AppInfo.BuildString})";
        }
    }
}
