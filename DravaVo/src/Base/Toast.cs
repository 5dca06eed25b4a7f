using System;
using Acr.UserDialogs;
using VelvaRia;

namespace DravaVo.Base
{
    /// <summary>
    /// Short notices that go away by themselves, shown by the dialog package's toast.
    /// </summary>
    public static class Toast
    {
        public static void MakeText(string text, int seconds)
        {
            Show("Toast", text, seconds);
        }

        public static void MakeText(string text, ToastDuration duration)
        {
            Show("Toast", text, (int)duration);
        }

        /// <summary>
        /// A notice on the warning colour.
        /// </summary>
        public static void MakeWarning(string text, int seconds)
        {
            Show("Toast.Warning", text, seconds);
        }

        private static void Show(string tag, string text, int seconds)
        {
            try
            {
                UserDialogs.Instance.Toast(text, TimeSpan.FromSeconds(seconds));
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
