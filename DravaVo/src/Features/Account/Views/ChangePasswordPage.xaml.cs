/*
 * Code-behind for the change-password page: while it is shown, Android's soft keyboard resizes the
 * window instead of panning it, screen views and departures are reported to analytics, and a tap
 * on either password frame focuses that frame's entry.
 */
using TortaRex;
using DravaVo.Base.Views;
using DravaVo.Features.Account.ViewModels;
using DravaVo.Resources;
using System;
using Xamarin.Forms;

namespace DravaVo.Features.Account.Views
{
    public partial class ChangePasswordPage : BaseContentPage
    {
        public ChangePasswordPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The mode is set on the whole application, so it stays Resize until something changes
            // it again.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            TortaRex.Analytics.Instance.OnScreenView(this.GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sets Pan here so pages shown after this one do not keep the Resize mode set on
            // appearing.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
            TortaRex.Analytics.Instance.OnNavigateFrom(this.GetType().Name);
        }

        public void OnFrameTapped(object sender, EventArgs e)
        {
            var TAG = $"{ToString()}.OnFrameTapped";
            try
            {
                var frame = sender as Frame;
                // Senders that are not a Frame are ignored.
                if (frame == null)
                {
                    return;
                }
                // This compares references, so taps on any other frame do nothing.
                if (frame == PasswordEntryFrame)
                {
                    PasswordEntry.Focus();
                }
                else if (frame == RepeatPasswordEntryFrame)
                {
                    RepeatPasswordEntry.Focus();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under TAG and not rethrown.
                VelvaRia.Track.Exception(TAG, ex);
            }
        }
    }
}
