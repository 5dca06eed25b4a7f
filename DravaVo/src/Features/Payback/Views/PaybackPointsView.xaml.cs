/*
 * Shows a bindable points string and sizes its two labels once, at construction, from the main
 * display's pixel dimensions, choosing among three font tiers.
 */
using DravaVo.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Extensions.Svg;

namespace DravaVo.Features.Payback.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaybackPointsView : ContentView
    {
        /// <summary>
        /// One-way binding with a null default, so a bound source updates the view but not the
        /// reverse.
        /// </summary>
        public static readonly BindableProperty PaybackPointsProperty =
            BindableProperty.Create("PaybackPoints", typeof(string), typeof(PaybackPointsView), null, BindingMode.OneWay);

        public string PaybackPoints
        {
            get => (string)GetValue(PaybackPointsProperty);
            set => SetValue(PaybackPointsProperty, value);
        }
        public PaybackPointsView()
        {
            // Must run first, since it creates the labels the size checks below set.
            InitializeComponent();

            double height = DeviceDisplay.MainDisplayInfo.Height;
            double width = DeviceDisplay.MainDisplayInfo.Width;
            
            // Both limits must hold: 750x1334 gives 24/22, 1080x2340 gives 28/24, and a width of
            // 1081 falls through to 32/26.
            if (height <= 1334 && width <= 750)
            {
                PaybackPointsLabel.FontSize = 24;
                PaybackRedeemNowLabel.FontSize = 22;
            }
            else if (height <= 2340 && width <= 1080)
            {
                PaybackPointsLabel.FontSize = 28;
                PaybackRedeemNowLabel.FontSize = 24;
            }
            else
            {
                PaybackPointsLabel.FontSize = 32;
                PaybackRedeemNowLabel.FontSize = 26;
            }

        }
    }
}
