/*
 * Shows an action sheet on a page and returns a string asynchronously.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DravaVo.Base
{
    public interface ICustomActionSheet
    {
        Task<string> UseActionSheet(Page p, string title, string cancel, params string[] buttons);
    }
}
