using DravaVo.Features.Account.ViewModels;
using DravaVo.Features.Account.Views;
using Xamarin.Forms;
using Xunit;

namespace Tests.App
{
    public class ValidationTests
    {
        private static AccountPageViewModel OpenAccountPage(out AccountPage page)
        {
            var app = AppSetup.NewApplication();
            // German is set so that the label texts checked below are the German ones.
            AppSetup.SwitchTo("de", "ViewsAccountPageFirstNameLabelText", "Vorname*");
            app.MainPage = new Shell { Items = { new ContentPage() } };
            page = new AccountPage();
            return Assert.IsType<AccountPageViewModel>(page.BindingContext);
        }

        [Fact]
        public void TypedNameIsCheckedAndTheLabelShowsTheFirstFailedRule()
        {
            var vm = OpenAccountPage(out var page);
            var entry = page.FindByName<Entry>("FirstNameEntry");
            var label = page.FindByName<Label>("FirstNameLabel");

            // The digit breaks the letters-only rule, and that message is shown.
            entry.Text = "Anna3";
            Assert.True(Wait.For(() => label.Text == "Es sind nur Buchstaben erlaubt."));
            Assert.False(vm.FirstName.IsValid);
            entry.Text = "";
            // An empty name fails the required rule, whose message comes first.
            Assert.True(Wait.For(() => label.Text == "Einen Vornamen angeben."));
            entry.Text = "Anna-Lena";
            // A hyphen is allowed, and a valid value brings back the plain label text.
            Assert.True(Wait.For(() => label.Text == "Vorname*"));
            Assert.True(vm.FirstName.IsValid);
        }

        [Fact]
        public void EmailAndPasswordRulesAndTheirRepeatFields()
        {
            var vm = OpenAccountPage(out _);

            // An address without a top-level domain is refused.
            vm.Email.Value = "anna@example";
            vm.ValidateEmailCommand.Execute(null);
            Assert.Equal("Keine gültige E-Mail Adresse.", vm.EmailLabelText);
            vm.Email.Value = "Anna@Example.com";
            vm.RepeatEmail.Value = "anna@example.org";
            vm.ValidateRepeatEmailCommand.Execute(null);
            Assert.Equal("Die E-Mail Adressen stimmen nicht überein.", vm.RepeatEmailLabelText);
            vm.RepeatEmail.Value = "anna@example.com";
            Assert.True(vm.RepeatEmail.Validate());

            vm.Password.Value = "kurz";
            vm.ValidatePasswordCommand.Execute(null);
            // "kurz" has 4 characters, below the minimum of 8.
            Assert.Equal("Passwort muss mind. 8 Zeichen enthalten.", vm.PasswordLabelText);
            vm.Password.Value = "geheim123";
            vm.RepeatPassword.Value = "Geheim123";
            vm.ValidateRepeatPasswordCommand.Execute(null);
            // Passwords are compared with case: "geheim123" and "Geheim123" differ.
            Assert.Equal("Die Passwörter stimmen nicht überein.", vm.RepeatPasswordLabelText);
            vm.RepeatPassword.Value = "geheim123";
            vm.ValidateRepeatPasswordCommand.Execute(null);
            // Once they match, the label returns to its plain text.
            Assert.Equal("Passwort wiederholen", vm.RepeatPasswordLabelText);
        }
    }
}
