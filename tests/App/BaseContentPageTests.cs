using DravaVo.Base.Views;
using DravaVo.Features.Account.Views;
using DravaVo.Features.Alerts.ViewModels;
using DravaVo.Features.Alerts.Views;
using Xamarin.Forms;
using Xunit;

namespace Tests.App
{
    public class BaseContentPageTests
    {
        [Fact]
        public void PageGetsItsViewModelByNameAndShowsTheTextsOfTheCurrentLanguage()
        {
            var app = AppSetup.NewApplication();
            AppSetup.SwitchTo("en", "ViewsMandatoryUpdatePageUpdateButtonText", "Update now");

            var page = new MandatoryUpdatePage();
            app.MainPage = page;

            // The view model is found from the page's name.
            Assert.IsType<MandatoryUpdatePageViewModel>(page.BindingContext);
            // The version text is filled in asynchronously, hence the wait.
            Assert.True(Wait.For(() => page.FindByName<Label>("VersionLabel").Text?.StartsWith("v. ") == true));
            var label = page.FindByName<Label>("UpdateAvailableLabel");
            Assert.StartsWith("A new version of the app", label.Text);
            AppSetup.SwitchTo("de", "ViewsMandatoryUpdatePageUpdateButtonText", "Jetzt aktualisieren");
            // The same label follows a language switch without the page being rebuilt.
            Assert.True(Wait.For(() => label.Text.StartsWith("Eine neue Version der App")));
        }

        [Fact]
        public void TitleBarShowsTheTranslatedTitleAndItsImageAndFrameContentIsTheBody()
        {
            AppSetup.NewApplication();
            AppSetup.SwitchTo("en", "ViewsAccountOverviewPageTitle", "My account");

            var page = new AccountOverviewPage();

            var titleView = Assert.IsType<CustomTitleView>(Shell.GetTitleView(page));
            // The texts of a language switch reach the views on the main thread.
            Assert.True(Wait.For(() => titleView.Title == "My account"), titleView.Title);
            Assert.Equal("user.svg", titleView.TitleImage);
            // The title image is expected at a height of 25.
            Assert.Equal(25, titleView.TitleImageHeight);
            Assert.IsType<Frame>(page.Content);
        }
    }
}
