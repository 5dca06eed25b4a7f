/*
 * Code-behind for a modal barcode scanning page. The constructor sets the scanner view's timing
 * and rotation options and passes an optional shopping list name to the view model found in the
 * binding context. Tap handlers toggle the torch, or stop scanning and close the modal. Layout
 * handlers keep the scan area square and move the bottom frame by the iOS safe-area inset. Each
 * handler catches its own exceptions and reports them through VelvaRia.Track under a tag naming
 * the method.
 */
using System;
using DravaVo.Base.Views;
using DravaVo.Features.BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace DravaVo.Features.BarcodeScanner.Views
{
    public partial class BarcodeScannerPage : BaseContentPage
    {
        public BarcodeScannerPage(string shoppingListName = "")
        {
            string TAG = $"{this}.BarcodeScannerPage";
            try
            {
                InitializeComponent();
                scanView.Options.DelayBetweenAnalyzingFrames = 5;
                scanView.Options.DelayBetweenContinuousScans = 5;
                scanView.Options.AutoRotate = true;
                // The view model is expected to be the binding context once InitializeComponent
                // has run. If it is not, a warning is logged and the shopping list name is never
                // passed on.
                if (!(BindingContext is BarcodeScannerPageViewModel vm))
                {
                    VelvaRia.Track.Warning(TAG, $"vm is null");
                    return;
                }
                vm.ShoppingListName = shoppingListName;
            }
            catch (Exception e)
            {
                VelvaRia.Track.Exception(TAG, e);
            }
        }

        
        public void OnBarcodeScannerFramePropertyChanged(object sender, EventArgs e)
        {
            string TAG = $"{this}.OnShoppinListFramePropertyChanged";
            try
            {
                // The handler's signature accepts any EventArgs, so anything other than a property
                // change is ignored.
                if (!(e is PropertyChangedEventArgs arg))
                    return;
                
                if (arg.PropertyName.Equals("Height"))
                {
                    // This only acts when the page reports iOS safe-area insets. The inset is
                    // negated, so a bottom inset of 34 gives a bottom margin of -34, extending the
                    // frame down into the safe area.
                    if (!this.On<iOS>().SafeAreaInsets().IsEmpty)
                    {
                        SetSafeAreaInsetBottomOnIOS(-1 * this.On<iOS>().SafeAreaInsets().Bottom);
                    }
                } 
            }
            catch (Exception exe)
            {
                VelvaRia.Track.Exception(TAG, exe);
            }
        }

        public void SetSafeAreaInsetBottomOnIOS(double bottom)
        {
            string TAG = $"{this}.SetSafeAreaInsetBottomOnIOS";
            try
            {
                // Posted to the main thread because it changes a UI property. The left, top and
                // right margins are copied unchanged.
                Device.BeginInvokeOnMainThread(() =>
                {
                    BarcodeScannerFrame.Margin = new Thickness(BarcodeScannerFrame.Margin.Left,
                        BarcodeScannerFrame.Margin.Top, BarcodeScannerFrame.Margin.Right, bottom);
                });
            }
            catch (Exception exe)
            {
                VelvaRia.Track.Exception(TAG, exe);
            }
        }
        
        public void OnCloseTapped(object sender, EventArgs e)
        {
            string TAG = $"{this}.OnCloseTapped";
            try
            {
                if (!(BindingContext is BarcodeScannerPageViewModel vm))
                    return;
                
                // The view model is unsubscribed and scanning is stopped before the modal is
                // popped, so scanning does not continue while the page closes.
                vm.UnSubscribeEvents();
                vm.IsScanning = false;
                
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception exe)
            {
                VelvaRia.Track.Exception(TAG, exe);
            }
        }

        public void OnFlashTapped(object sender, EventArgs e)
        {
            string TAG = $"{this}.OnFlashTapped";
            try
            {
                scanView.ToggleTorch();
            }
            catch (Exception exe)
            {
                VelvaRia.Track.Exception(TAG, exe);
            }
        }
        
        void OnScanViewFramePropertyChanged(object sender, EventArgs e)
        {
            string TAG = $"{this}.OnScanViewFramePropertyChanged";
            try
            {
                // Setting height equal to width makes both the scanner and its frame square. This
                // is recomputed on every property change of the frame.
                scanView.HeightRequest = scanView.Width;
                ScanViewFrame.HeightRequest = ScanViewFrame.Width;
            }
            catch (Exception exe)
            {
                VelvaRia.Track.Exception(TAG, exe);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The runtime type name, here BarcodeScannerPage, is reported as the screen name.
            TortaRex.Analytics.Instance.OnScreenView(GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name);
        }
    }
}
