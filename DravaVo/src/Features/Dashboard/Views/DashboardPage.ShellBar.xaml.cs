/*
 * Sets this dashboard page's Shell bar background to the app-wide "OffWhiteColor" resource.
 */
using DravaVo.Base.ViewModels;
using DravaVo.Base.Views;
using DravaVo.Features.Dashboard.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Dashboard.Views
{
    public partial class DashboardPage : BaseContentPage
    {
        void SetShellBarBackground()
        {
            // Throws if the key is missing or the stored value isn't a Color.
            Shell.SetBackgroundColor(this, (Color)Xamarin.Forms.Application.Current.Resources["OffWhiteColor"]);
        }
    }
}
