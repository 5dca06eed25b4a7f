namespace Real.PAYBACK.Integration.UI.Services
{
    /// <summary>
    /// Opens the PAYBACK app, or its store page when it is not installed
    /// </summary>
    public interface IPaybackApp
    {
        void NavigateToApp();

        bool isPaybackAppInstalled();
    }
}
