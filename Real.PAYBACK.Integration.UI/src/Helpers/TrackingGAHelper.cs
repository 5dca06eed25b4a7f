namespace Real.PAYBACK.Integration.UI.Helpers
{
    /// <summary>
    /// Campaign tracking parameters of the PAYBACK web pages opened from the app
    /// </summary>
    public static class TrackingGAHelper
    {
        /// <summary>
        /// Appends the tracking parameters to a url that already has a query
        /// </summary>
        public static string AppendParameters(string url)
        {
            return url + "&utm_source=app&utm_medium=webview";
        }
    }
}
