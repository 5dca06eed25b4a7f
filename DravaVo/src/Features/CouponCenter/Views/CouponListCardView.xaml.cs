/*
 * Shows one coupon as a card. When the binding context becomes a CouponDetailsModel, it sizes the
 * labels by screen pixels and fills in the title, subtitle and validity text, while a SkiaSharp
 * paint handler draws a dashed frame around the canvas. Tapping the barcode control opens a
 * CouponDetailsPage for the same bound model and then reports the view. Every handler catches its
 * own exceptions and passes them to Track.Exception, tagged with the instance name plus the method
 * name.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using DravaVo.Features.CouponCenter.Helpers;
using DravaVo.Features.Language;
using VelvaRia;
using VelvaRia.CouponCenter.Models;


namespace DravaVo.Features.CouponCenter.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CouponListCardView : ContentView
    {
        public CouponListCardView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is an async void event handler, so the try block is what keeps failures from
        /// escaping to the UI thread. The view is tracked only after PushAsync completes, and only
        /// when the bound model has a non-empty Id. A context that is not a coupon still pushes a
        /// page, built with null.
        /// </summary>
        public async void OnOpenBarcodeClicked(object sender, EventArgs e)
        {
            String TAG = ToString() + ".OnOpenBarcodeClicked";

            try
            {
                // The flag is set before PushAsync starts and is not cleared anywhere in this
                // handler.
                NavigationHelper.Instance.IsNavigatingInternal = true;
                var couponListItem = BindingContext as CouponDetailsModel;
                await Shell.Current.Navigation.PushAsync(new CouponDetailsPage(couponListItem));
                if (couponListItem != null && !string.IsNullOrEmpty(couponListItem.Id))
                {
                    Gateway.Instance.CouponCenter.TrackCouponView(couponListItem.Id);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            String TAG = ToString() + ".OnCanvasViewPaintSurface";

            try
            {
                var info = args.Info;
                SKSurface surface = args.Surface;
                SKCanvas canvas = surface.Canvas;
                // The dash pattern is in pixels: 10 drawn, then a 5 gap. Android uses 20 drawn and
                // a 5 gap. Both platforms end up with the same 16-pixel stroke.
                float[] intervals = new float[]
                {
                    10f,
                    5f
                } ;
                float strokeWidth = 4.0f * 4f;
                if (Device.RuntimePlatform == Device.Android)
                {
                    intervals = new float[] { 10f*2, 5f };
                    strokeWidth = 4.0f*4f;
                }
                
                // Clears the surface to transparent so each repaint starts empty instead of
                // drawing over the previous frame.
                canvas.Clear();


                // dashed border
                var dashedBorderPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColor.FromHsl(13f, 79f, 53f),
                    StrokeWidth = strokeWidth,                   
                    StrokeCap = SKStrokeCap.Butt,
                    PathEffect = SKPathEffect.CreateDash(intervals, 20f),
                };

                // The path runs exactly along the canvas edges and the stroke is centred on it, so
                // only the inner 8 of the 16 pixels show. The dash phase of 20 starts 5 pixels
                // into the 15-pixel default cycle, and inside the gap of Android's 25-pixel cycle.
                var rectPath = new SKPath();
                rectPath.MoveTo(0, 0);   // top left
                rectPath.LineTo(info.Width, 0);   // top right
                rectPath.LineTo(info.Width, info.Height);   // bottom right
                rectPath.LineTo(0, info.Height);   // bottom left
                rectPath.LineTo(0, 0); // back top left

                canvas.DrawPath(rectPath, dashedBorderPaint);
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }

        /// <summary>
        /// Calls the base first so bindings update, then returns early unless the context is a
        /// CouponDetailsModel.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            String TAG = ToString() + ".OnBindingContextChanged";

            try
            {
                base.OnBindingContextChanged();              
                var couponListItem = BindingContext as CouponDetailsModel;
                if (couponListItem == null)
                {
                    return;
                }

                // MainDisplayInfo reports physical pixels, and both limits must hold. A 750 by
                // 1334 screen gets 13/11/9, while 1080 by 1334 fails the width test and falls to
                // the next check. A 1080 by 2340 screen gets 14/12/10, and anything larger gets
                // 14/12/10 as well.
                var info = DeviceDisplay.MainDisplayInfo; 
                var width = info.Width; 
                var height = info.Height; 

                // iphone SE
                if (height <= 1334 && width <= 750)
                {
                    TitleLabel.FontSize = 13;
                    SubtitleLabel.FontSize = 11;
                    ValidityLabel.FontSize = 9;
                }
                else if (height <= 2340 && width <= 1080) // iphone 12 + some others
                {
                    TitleLabel.FontSize = 14;
                    SubtitleLabel.FontSize = 12;
                    ValidityLabel.FontSize = 10;
                }
                else // huawei
                {
                    TitleLabel.FontSize = 14;
                    SubtitleLabel.FontSize = 12;
                    ValidityLabel.FontSize = 10;
                }

                // An unset ValidFrom (the DateTime default) shows only the end date; otherwise the
                // text has two lines, from and till. Day and month are zero-padded, so day 5 and
                // month 3 read 05.03 before the year. The prefix texts come from application
                // resources, and the cast throws if a key is missing, which ends in the catch.
                if (couponListItem.ValidFrom.Equals(default(DateTime))) 
                {
                    ValidityLabel.Text = string.Format("{0} {1}.{2}.{3}", (string)Application.Current.Resources["ViewsCouponListCardViewValidTillText"], string.Format("{0:00}", couponListItem.ValidTill.Day), string.Format("{0:00}", couponListItem.ValidTill.Month), couponListItem.ValidTill.Year);                    
                }
                else {
                    ValidityLabel.Text = string.Format("{0} {1}.{2}.{3}\r\n{4} {5}.{6}.{7}", (string)Application.Current.Resources["ViewsCouponListCardViewValidFromText"], string.Format("{0:00}", couponListItem.ValidFrom.Day), string.Format("{0:00}", couponListItem.ValidFrom.Month), couponListItem.ValidFrom.Year, (string)Application.Current.Resources["ViewsCouponListCardViewValidFromTillText"], string.Format("{0:00}", couponListItem.ValidTill.Day), string.Format("{0:00}", couponListItem.ValidTill.Month), couponListItem.ValidTill.Year);
                }                              

                // One specific German title is replaced with built-in text for en, tr and uk,
                // while de keeps the model's own text. Any other language leaves both labels
                // untouched in this branch. A null Title throws here and lands in the catch.
                if(couponListItem.Title.Equals("1 Packung/Flasche GRATIS dazu"))
                {
                    if (LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("de"))
                    {
                        TitleLabel.Text = couponListItem.Title;
                        SubtitleLabel.Text = couponListItem.Subtitle;
                    }
                    else if (LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("en"))
                    {
                        TitleLabel.Text = "1 pack/bottle FREE";
                        SubtitleLabel.Text = "with the purchase of 2 packs/bottles of Persil";
                    }
                    else if (LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("tr"))
                    {
                        TitleLabel.Text = "1 paket/şişe ÜCRETSİZ ekleyin";
                        SubtitleLabel.Text = "2 paket/şişe Persil alımında";
                    }else if (LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName.Equals("uk"))
                    {
                        TitleLabel.Text = "Додайте 1 пачку/пляшку БЕЗКОШТОВНО";
                        SubtitleLabel.Text = "при покупці 2 пачок/пляшок Persil";
                    } 
                }
                else
                {
                    TitleLabel.Text = couponListItem.Title;
                    SubtitleLabel.Text = couponListItem.Subtitle;
                }
              
            }
            catch (Exception ex)
            {
                Track.Exception(TAG, ex);
            }
        }
    }
}
