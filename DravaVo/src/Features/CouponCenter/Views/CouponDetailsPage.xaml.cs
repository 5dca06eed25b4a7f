/*
 * Shows one coupon's details. The constructor wraps the given coupon model in a
 * CouponDetailsPageViewModel, and the other handlers read it back from BindingContext, returning
 * early when it is some other type. Appearing raises the screen to full brightness and logs
 * analytics, and disappearing resets the brightness, so the two overrides work as a pair. Two
 * SkiaSharp paint handlers draw a dashed border and a stacked DataBar barcode, and each hides the
 * loading dialog on the main thread once it has drawn. OnBindingContextChanged fills the validity,
 * title and subtitle labels, and every member reports caught exceptions through Track.Exception
 * with a tag naming that member.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using ZintNet;
using DravaVo.Base.Display;
using DravaVo.Features.CouponCenter.ViewModels;
using DravaVo.Resources;
using SkiaSharp;
using DravaVo.Base;
using DravaVo.Base.Views;
using DravaVo.Features;
using DravaVo.Features.Language;
using SkiaSharp.Views.Forms;
using VelvaRia;
using VelvaRia.CouponCenter.Models;

namespace DravaVo.Features.CouponCenter.Views
{
    public partial class CouponDetailsPage : BaseContentPage
    {
        public CouponDetailsPage(CouponDetailsModel couponListItem)
        {
            // The tag joins the page's ToString result with the member name, so a tracked
            // exception points to this constructor.
            string tag = this + ".ctor";
            
            try
            {
                InitializeComponent();
                // Setting the binding context raises OnBindingContextChanged, which fills the
                // labels; InitializeComponent must run first so those labels exist.
                BindingContext = new CouponDetailsPageViewModel(couponListItem);
            }
            catch (Exception e)
            {
                // Failures are only tracked, so the page can still show with no view model bound,
                // and the later handlers then return early.
                Track.Exception(tag, e);
            }
        }

        protected override void OnAppearing()
        {
            string tag = this + ".OnAppearing";
            
            try
            {
                base.OnAppearing();
                
                TortaRex.Analytics.Instance.OnScreenView(GetType().Name, null);
                // Brightness is raised before the view model check, so it applies even when the
                // analytics event is skipped; OnDisappearing restores it.
                CrossDisplayService.SetBrightness(1.0f);

                if (!(BindingContext is CouponDetailsPageViewModel viewModel)) return;

                // The event records the current store's Bkz value and the coupon's barcode data,
                // both read at the moment the page appears.
                var customEventData = new System.Collections.Generic.Dictionary<string, string>
                {
                    {DravaVo.Resources.CustomEventProperties.StoreBKZ, Gateway.Instance.MyStore.Bkz},
                    {DravaVo.Resources.CustomEventProperties.Coupon, viewModel.CouponItem.BarcodeData}
                };
                
                TortaRex.Analytics.Instance.OnCustomEvent(DravaVo.Resources.CustomEvents.CouponCenterDetailsShown, customEventData);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        protected override void OnDisappearing()
        {
            string tag = this + ".OnDisappearing";
            
            try
            {
                base.OnDisappearing();

                TortaRex.Analytics.Instance.OnNavigateFrom(GetType().Name, null);
                // Undoes the brightness raised in OnAppearing; because it runs after the
                // navigation event, a failure in that call skips the reset.
                CrossDisplayService.ResetBrightness();
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        public void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            string tag = this + ".OnCanvasViewPaintSurface";
            try
            {
                SKImageInfo info = args.Info;
                SKCanvas canvas = args.Surface.Canvas;
                
                // Dash intervals are on and off lengths in pixels: 10 on and 5 off by default, and
                // 20 on and 5 off on Android, with the pattern starting at phase 20.
                float[] segments = {10,5};
                
                float thickness = 16;
                if (Device.RuntimePlatform == "Android")
                {
                    segments = new float[] {20,5};
                    thickness = 16;
                }
                

                // Clearing first stops earlier frames from showing through when the surface is
                // repainted.
                canvas.Clear();

                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColor.FromHsl(13, 59, 53),
                    StrokeWidth = thickness,
                    StrokeCap = SKStrokeCap.Butt,
                    PathEffect = SKPathEffect.CreateDash(segments, 20),
                };

                // create the SKPath object
                var path = new SKPath();

                // draw some lines
                path.MoveTo(0, 0);
                // The path runs along all four canvas edges; a stroke is centred on its path, so
                // only the inner half of the 16-pixel width lands inside the canvas.
                path.LineTo(info.Width, 0);
                path.LineTo(info.Width, info.Height);
                path.LineTo(0, info.Height);
                path.LineTo(0, 0);

                // add path to draw
                canvas.DrawPath(path, paint);

                // The dialog is hidden through the main thread whatever thread raised the paint
                // event; both paint handlers do this, so it closes after whichever canvas draws
                // first.
                Device.BeginInvokeOnMainThread(
                    delegate
                    {
                        LoadingDialog.HideDialog();
                    });
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        /// <summary>
        /// Declared async void so the alert in the ZintNet catch can be awaited.
        /// </summary>
        public async void OnBarcodeViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            string tag = this + ".OnBarcodeViewPaintSurface";
            try
            {
                if (!(BindingContext is CouponDetailsPageViewModel viewModel)) return;
                ZintNetLib barcode = new ZintNetLib();

                // Sets six segments per row for the stacked DataBar symbol created below.
                barcode.DatabarExpandedSegments = 6;

                _ = viewModel.CouponItem.BarcodeType;

                // Parentheses become square brackets before encoding, so "(01)123" is passed as
                // "[01]123"; a null BarcodeData throws here and ends in the general catch.
                string barcodeData = viewModel.CouponItem.BarcodeData.Replace('(', '[').Replace(')', ']');

                barcode.CreateBarcode(Symbology.DBARSTK, barcodeData );

                SKPoint barcodeWidthOffset = new SKPoint(0, 0);
                
	            // The element width and left offset come from the canvas width in pixels, with one
	            // table for iOS and one for other platforms; the final else covers widths 600 to
	            // 799.
	            int width = args.Info.Width; // Width of Canvas
	            if (Device.RuntimePlatform == Device.iOS)
	            {
		            if (width >= 1000)
		            {
			            barcode.ElementXDimension = 6;
			            barcodeWidthOffset.X=100;
		            }
		            else if (width >= 800)
		            {
			            barcode.ElementXDimension = 5;
			            barcodeWidthOffset.X=100;
		            }
		            else if (width < 600)
		            {
			            barcode.ElementXDimension = 3;
			            barcodeWidthOffset.X = 100;
		            }
		            else
		            {
			            barcode.ElementXDimension = 4;
			            barcodeWidthOffset.X=50;
		            }
	            }
	            else
	            {
		            // Outside iOS, widths of 1100 or more keep element size 5 but use the smaller
		            // offset of 50.
		            if (width >= 1100)
		            {
			            barcode.ElementXDimension = 5;
			            barcodeWidthOffset.X=50;			            
		            }
		            else if (width >= 800)
		            {
			            barcode.ElementXDimension = 5;
			            barcodeWidthOffset.X=100;
		            }
		            else if (width < 600)
		            {
			            barcode.ElementXDimension = 3;
			            barcodeWidthOffset.X = 50;
		            }
		            else
		            {
			            barcode.ElementXDimension = 4;
			            barcodeWidthOffset.X=100;
		            }
	            }


                // For data longer than 13 characters each element shrinks by one and the offset is
                // halved, so on iOS at width 900 the values 5 and 100 become 4 and 50.
                if (barcode.Symbology == Symbology.PDF417)
                {
                   
                    barcodeWidthOffset.X = 0;
                }
                else
                {
                    if (barcodeData.Length > 13)
                    {
                        barcode.ElementXDimension -= 1;
                        barcodeWidthOffset.X = barcodeWidthOffset.X / 2;
                    }
                }


                barcode.Multiplier = 1.0f;
                barcode.BarcodeColor = SKColors.Black;
                // The height is fixed at 500 whatever the canvas size, and the human-readable text
                // below the bars is turned off.
                barcode.BarcodeHeight = 500;
                barcode.TextVisible = false;

                SKImageInfo info = args.Info;

                SKSurface surface = args.Surface;
                SKCanvas canvas = surface.Canvas;

                // The symbol is sized against the canvas before the canvas is cleared and the
                // barcode is drawn at the chosen offset.
                barcode.SymbolSize(canvas);

                  canvas.Clear();
                  barcode.DrawBarcode(canvas, barcodeWidthOffset);

                
                Device.BeginInvokeOnMainThread(
                    delegate
                    {
                        LoadingDialog.HideDialog();
                    });
            }
            catch (ZintNetDLLException exception)
            {
                // The title, text and button label come from application resources, and the
                // exception is tracked only after the alert is dismissed.
                await DisplayAlert(Application.Current.Resources["ViewsCouponDetailsPageBarcodeCannotBeDisplayedAlertTitle"] as String, Application.Current.Resources["ViewsCouponDetailsPageBarcodeCannotBeDisplayedAlertText"] as String, Application.Current.Resources["ViewsBaseDefaultOkButtonText"] as String);
                Track.Exception(tag, exception);
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }

        protected override void OnBindingContextChanged() 
        {
            string tag = this + ".OnBindingContextChanged";
            
            try
            {
                base.OnBindingContextChanged();
                
                if (!(BindingContext is CouponDetailsPageViewModel viewModel)) return;

                // A ValidFrom equal to default(DateTime) means there is no start date, so only the
                // end date is shown; otherwise a start line and an end line are joined with CRLF.
                if (viewModel.CouponItem.ValidFrom.Equals(new DateTime()))
                {
                    // Day and month are padded to two digits, so day 5 of month 3 prints as 05.03,
                    // followed by the unpadded year.
                    ValidityLabel.Text = string.Format("{0} {1}.{2}.{3}", Application.Current.Resources["ViewsCouponListCardViewValidTillText"], String.Format("{0:00}", viewModel.CouponItem.ValidTill.Day),String.Format("{0:00}", viewModel.CouponItem.ValidTill.Month), viewModel.CouponItem.ValidTill.Year);
                }
                else
                {
                    ValidityLabel.Text = string.Format("{0} {1}.{2}.{3}\r\n{4} {5}.{6}.{7}", Application.Current.Resources["ViewsCouponListCardViewValidFromText"], String.Format("{0:00}", viewModel.CouponItem.ValidFrom.Day),String.Format("{0:00}", viewModel.CouponItem.ValidFrom.Month), viewModel.CouponItem.ValidFrom.Year, Application.Current.Resources["ViewsCouponListCardViewValidFromTillText"],String.Format("{0:00}", viewModel.CouponItem.ValidTill.Day),String.Format("{0:00}", viewModel.CouponItem.ValidTill.Month), viewModel.CouponItem.ValidTill.Year);
                }

                // One exact German title gets hard-coded texts for en, tr and uk, and German uses
                // the model's texts; for any other language both labels keep their previous text.
                if (viewModel.CouponItem.Title.Equals("1 Packung/Flasche GRATIS dazu"))
                {
                    if (LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("de"))
                    {
                      TitleLabel.Text = viewModel.CouponItem.Title;
                      SubtitleLabel.Text = viewModel.CouponItem.Subtitle;
                    }
                    else if(LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("en"))
                    {
                        TitleLabel.Text = "1 pack/bottle FREE";
                        SubtitleLabel.Text ="with the purchase of 2 packs/bottles of Persil";
                    }
                    else if(LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("tr"))
                    {
                        TitleLabel.Text = "1 paket/şişe ÜCRETSİZ ekleyin";
                        SubtitleLabel.Text ="2 paket/şişe Persil alımında";
                    }
                    else if(LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("uk"))
                    {
                        TitleLabel.Text = "Додайте 1 пачку/пляшку БЕЗКОШТОВНО";
                        SubtitleLabel.Text ="при покупці 2 пачок/пляшок Persil";
                    }
                }
                else
                {
                    // Every other coupon shows the model's title and subtitle as given, whatever
                    // the current language.
                    TitleLabel.Text = viewModel.CouponItem.Title;
                    SubtitleLabel.Text = viewModel.CouponItem.Subtitle;
                }
            }
            catch (Exception e)
            {
                Track.Exception(tag, e);
            }
        }
    }
}
