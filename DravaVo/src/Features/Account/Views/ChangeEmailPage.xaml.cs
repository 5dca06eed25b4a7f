/*
 * Shows a page with two email entry fields. While the page is visible, the app-wide Android
 * soft-keyboard mode is switched to resize the window and set back to pan when it goes away, and
 * each transition is reported to Analytics. Tapping a field's surrounding frame moves keyboard
 * focus into that field.
 */
using System;
using TortaRex;
using DravaVo.Base.Views;
using DravaVo.Features.Account.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeEmailPage : BaseContentPage
    {
        public ChangeEmailPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            Analytics.Instance.OnScreenView(this.GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The mode set in OnAppearing is app-wide, so it is reset here and does not carry over
            // to other pages.
            Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
            Analytics.Instance.OnNavigateFrom(this.GetType().Name);
        }
        
        public void OnFrameTapped (object sender, EventArgs e)
        {
            string TAG = this + ".OnFrameTapped";
            // Senders that are not a Frame, and frames matching neither field, are ignored; any
            // exception is tracked and not rethrown.
            try{ if (!(sender is Frame frame)) return;
                if (frame == EmailEntryFrame) EmailEntry.Focus();
                else if (frame == RepeatEmailEntryFrame) RepeatEmailEntry.Focus();
            }
            catch (Exception exc) { VelvaRia.Track.Exception(TAG, exc); }
        }
    }
}
