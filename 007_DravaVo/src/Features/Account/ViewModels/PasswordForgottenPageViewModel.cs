using DravaVo.Base.ViewModels;

namespace DravaVo.Features.Account.ViewModels
{
    /// <summary>
    /// Registered in ViewModelLocator; its members come with its page.
    /// </summary>
    public class PasswordForgottenPageViewModel : ViewModelBase
    {
    }
}
