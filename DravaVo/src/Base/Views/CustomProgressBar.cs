/*
 * Subclasses ProgressBar without adding members, so it behaves just as the base control does.
 */
using Xamarin.Forms;

namespace DravaVo.Base.Views
{
    public class CustomProgressBar : Xamarin.Forms.ProgressBar
    {
        public CustomProgressBar()
        {
        }
    }
}
