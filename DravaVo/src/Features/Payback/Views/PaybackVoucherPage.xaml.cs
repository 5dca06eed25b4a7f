using System;
using DravaVo.Base.Views;
using Real.PAYBACK.Integration.UI.ViewModels;
using TortaRex;
using VelvaRia;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Payback.Views
{
    /// <summary>
    /// The PAYBACK e-voucher web page, sized to its web view; an activation on the page reloads the balance.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaybackVoucherPage : BaseContentPage
    {
        public PaybackVoucherPage()
        {
            InitializeComponent();
            // Attached once, in the constructor; every size the web view takes is handed to the
            // view model.
            VoucherWebView.SizeChanged += OnVoucherWebViewSizeChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as PaybackVoucherViewModel)?.OnPageAppearing(EventArgs.Empty);
            Analytics.Instance.OnScreenView(GetType().Name);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Analytics.Instance.OnNavigateFrom(GetType().Name);
        }

        private void OnVoucherWebViewSizeChanged(object sender, EventArgs e)
        {
            var tag = $"{this}.OnVoucherWebViewSizeChanged";
            try
            {
                if (BindingContext is PaybackVoucherViewModel viewModel)
                {
                    // Before the first layout Width and Height are -1. The size is passed on each
                    // change, so the view model ends with the laid-out size.
                    viewModel.WebViewSize = new Size(VoucherWebView.Width, VoucherWebView.Height);
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
