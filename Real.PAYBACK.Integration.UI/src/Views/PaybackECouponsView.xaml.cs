using Real.PAYBACK.Integration.UI.ViewModels;
using Sentry;
using System;
using Xamarin.Forms;

namespace Real.PAYBACK.Integration.UI.Views
{
    /// <summary>
    /// The PAYBACK e-coupons page, sized to the view
    /// </summary>
    public partial class PaybackECouponsView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PaybackECouponsView"/> class.
        /// </summary>
        public PaybackECouponsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The page is loaded again for the view's new size
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            try
            {
                if (BindingContext is PaybackCouponsViewModel viewModel)
                {
                    viewModel.WebViewSize = new Size(width, height);
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }
    }
}
