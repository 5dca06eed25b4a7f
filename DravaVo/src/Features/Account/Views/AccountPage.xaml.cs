/*
 * Code-behind for a page that sets its translated title and white user icon, asks any bound
 * AccountPageViewModel to load user data, and relabels tapped frames.
 */
using System;
using DravaVo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravaVo.Features.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage
    {
        public AccountPage()
        {
            // Runs before the BindingContext lookup below; if no AccountPageViewModel is bound by
            // then, the lookup yields null and the load is skipped.
            InitializeComponent();

            Title = StyleHelper.Translate("ViewsAccountPageTitle");
            TitleImage = "user.svg";
            TitleImageColor = Color.White;
            // The form shows the signed-in user's data.
            (BindingContext as ViewModels.AccountPageViewModel)?.GetRossoUserData();
        }

        private void OnFrameTapped(object sender, EventArgs e)
        {
            // Senders that are not a Frame are left unchanged.
            if (sender is Frame component) component.StyleId = "frametapped";
        }
    }
}
