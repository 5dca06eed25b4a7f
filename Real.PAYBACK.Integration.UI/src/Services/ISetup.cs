namespace Real.PAYBACK.Integration.UI.Services
{
    /// <summary>
    /// Platform setup of the PAYBACK views
    /// </summary>
    public interface ISetup
    {
        void Init();
    }
}
