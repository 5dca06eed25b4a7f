using Real.PAYBACK.Integration.Schemas;

namespace Real.PAYBACK.Integration.UI.Components.WebViews
{
    /// <summary>
    /// Listener of the PAYBACK registration page
    /// </summary>
    public interface IPBRegistrationFinished
    {
        void onCancel(string error);

        void onFinished(PaybackRegistration dataIn);
    }
}
