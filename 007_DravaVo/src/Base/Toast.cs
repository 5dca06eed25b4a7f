using System;
using VelvaRia;

namespace DravaVo.Base
{
    /// <summary>
    /// Short notices that go away by themselves. The dialog stand-in has no toast yet, so the notice is written
    /// to the app's log (tag "Toast") with its duration.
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
                Track.Info(tag, $"{text} ({seconds} s)");
            }
            catch (Exception ex)
            {
                Track.Exception(tag, ex);
            }
        }
    }
}
