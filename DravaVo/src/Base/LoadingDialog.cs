using System;
using VelvaRia;
using Xamarin.Forms;

namespace DravaVo.Base
{
    /// <summary>
    /// The app-wide busy indicator: the shown page's IsBusy, which the platform shows as its activity indicator.
    /// </summary>
    public static class LoadingDialog
    {
        public static void ShowDialog()
        {
            SetBusy(true);
        }

        public static void HideDialog()
        {
            SetBusy(false);
        }

        private static void SetBusy(bool busy)
        {
            string tag = "DravaVo.Base.LoadingDialog.SetBusy";
            try
            {
                Page page = Application.Current?.MainPage;
                if (page != null)
                {
                    page.IsBusy = busy;
                }
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
