using Real.PAYBACK.Integration.Schemas;

namespace Real.PAYBACK.Integration.UI.Components.WebViews
{
    /// <summary>
    /// Listener of the PAYBACK e-voucher page
    /// </summary>
    public interface IPBVoucherActivation
    {
        void OnVoucherActivated(PaybackVoucherActivation dataIn);
    }
}
