using System.Globalization;
using Crowdin.Xamarin.Forms;
using DravaVo.Features.Language;
using VelvaRia;
using Xunit;

namespace Tests.App
{
    public class LanguageTests
    {
        private const string Key = "ViewsWeeklyOffersPageTitle";

        [Fact]
        public void PickedLanguageFillsTheTextsAndIsKeptForTheNextStart()
        {
            AppSetup.NewApplication();
            AppSetup.SwitchTo("en", Key, "Offers");
            AppSetup.SwitchTo("tr", Key, "Fırsatlar");
            // The picked language is stored under "language" for the next start.
            Assert.Equal("tr", Gateway.Instance.Storage.LocalDrive.LoadGeneralItem("language"));

            // Next start: a new app on a device in English takes the kept choice.
            AppSetup.NewApplication();
            // The device reports English, but the stored "tr" choice wins.
            DynamicResourcesLoader.CurrentCulture = new CultureInfo("en-US");
            LanguageManager.Instance.Init();
            Assert.True(Wait.For(() => AppSetup.Text(Key) == "Fırsatlar"));
            Assert.Equal("Fırsatlar", LanguageManager.Instance.GetResource(Key));
        }

        [Fact]
        public void LanguageWithoutBundledTextsShowsGerman()
        {
            AppSetup.NewApplication();
            AppSetup.SwitchTo("en", Key, "Offers");
            AppSetup.SwitchTo("cs", Key, "Angebote");
            // Czech stays the current culture even though its texts are the German ones.
            Assert.Equal("cs", LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName);
        }

        [Fact]
        public void UnsupportedDeviceLanguageFallsBackToGermanAndKeepsIt()
        {
            AppSetup.NewApplication();
            // With no stored choice, the device language decides.
            Gateway.Instance.Storage.LocalDrive.DeleteGeneralItem("language");
            DynamicResourcesLoader.CurrentCulture = new CultureInfo("ja-JP");
            LanguageManager.Instance.Init();
            Assert.True(Wait.For(() => AppSetup.Text(Key) == "Angebote"));
            // The German fallback is stored, so later starts keep it.
            Assert.Equal("de", Gateway.Instance.Storage.LocalDrive.LoadGeneralItem("language"));
            // An unknown key gives an empty string, not null.
            Assert.Equal("", LanguageManager.Instance.GetResource("NoSuchKey"));
        }
    }
}
