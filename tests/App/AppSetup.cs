using DravaVo.Features.Language;
using DravaVo.Styles;
using Xamarin.Forms;

namespace Tests.App
{
    /// <summary>
    /// The app's base as the host starts it: the server, the headless Forms platform, and an Application with the
    /// light theme; then a language is switched in and awaited.
    /// </summary>
    internal static class AppSetup
    {
        public static Application NewApplication()
        {
            _ = TestServer.Root;
            Forms.Init(new Android.App.Activity(), null);
            return new Application { Resources = new LightTheme() };
        }

        public static string Text(string key)
        {
            return Application.Current.Resources.TryGetValue(key, out var value) ? value as string : null;
        }

        public static void SwitchTo(string language, string key, string expected)
        {
            LanguageManager.Instance.SwitchLanguage(language);
            Xunit.Assert.True(Wait.For(() => Text(key) == expected), $"{key} is '{Text(key)}', not '{expected}'");
        }
    }
}
