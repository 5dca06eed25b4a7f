using System.Threading.Tasks;
using DravaVo.Base;
using DravaVo.Droid.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(CustomActionSheet))]

namespace DravaVo.Droid.Services
{
    /// <summary>
    /// The sheet is the page's own action sheet; the answer is the chosen button's text.
    /// </summary>
    public class CustomActionSheet : ICustomActionSheet
    {
        public Task<string> UseActionSheet(Page p, string title, string cancel, params string[] buttons)
        {
            return p.DisplayActionSheet(title, cancel, null, buttons);
        }
    }
}
