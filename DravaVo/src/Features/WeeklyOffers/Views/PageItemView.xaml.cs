/*
 * Sizes its grid to half the screen width; a tap publishes the bound page's number on the shared
 * message bus.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.WeeklyOffers.Views
{
    public partial class PageItemView : ContentView
    {
        public PageItemView()
        {
            this.InitializeComponent();
            // A 1080-pixel width at density 3 is 360 units, so the height is 180 minus 16, giving
            // 164.
            PageItemViewGrid.HeightRequest = (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 2) - 16;
        }

        public void OnPageTapped(object sender, System.EventArgs e)
        {
            // A tap publishes nothing unless the binding context is a PageModel.
            if (BindingContext is VelvaRia.WeeklyOffers.Models.PageModel pageModel)
                EventBus.MessageBus.Instance.Publish(new VelvaRia.Events.CatalogPageSelectedEvent(pageModel.PageNumber, true, true));
        }
    }
}
