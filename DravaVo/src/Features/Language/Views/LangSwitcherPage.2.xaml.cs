using DravaVo.Base.Views;
using VelvaRia;
using Xamarin.Forms;

namespace DravaVo.Features.Language.Views
{

    public partial class LangSwitcherPage : BaseContentPage
    {

    }
}
