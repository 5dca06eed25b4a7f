/*
 * Shows the app's current language in the flyout menu as a flag image and a localized language
 * name, and opens the language page when tapped. The constructor fills both once, then subscribes
 * through the message bus so each LanguageResourcesLoadedEvent re-runs the same refresh. Tapping
 * closes the flyout if it is open and navigates by route name to the language switcher page. Every
 * handler reports exceptions to Track instead of letting them escape.
 */
using Crowdin.Xamarin.Forms;
using DravaVo.Features.Language;
using VelvaRia;
using System;
using Xamarin.Forms.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using EventBus;
using EventBus.Interfaces;
using VelvaRia.Events;

namespace DravaVo.Features.FlyoutMenu.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LangSwitcherView : ContentView
    {
        /// <summary>
        /// Holds the handle the message bus returns for the resources-loaded subscription, kept for
        /// the life of the view.
        /// </summary>
        private ISubscription<LanguageResourcesLoadedEvent> LangResourcesLoadedSub;

        public LangSwitcherView()
        {
            InitializeComponent();
            // Runs before subscribing so the flag and name appear at once, without waiting for the
            // first language event.
            UpdateSwitcher();
            LangResourcesLoadedSub = MessageBus.Instance.Subscribe<LanguageResourcesLoadedEvent>(OnLanguageResourcesLoaded);
        }

        private void UpdateSwitcher()
        {
            // Combines this instance's ToString with the method name to tag any tracked exception.
            var methodName = $"{this}.{nameof(UpdateSwitcher)}";
            try
            {
                // Example: a culture of de-DE yields "de", so the flag becomes flag_de.svg and the
                // label gets the German resource.
                var lang = DynamicResourcesLoader.CurrentCulture.TwoLetterISOLanguageName;

                //The flag is set dynamically, depending on the selected language
                FlagIcon.Source = $"flag_{lang.ToLower()}.svg";

                // Codes outside these nine set only the flag, and the label keeps whatever text it
                // already had.
                if (lang.ToLower().Equals("cs"))
                {
                    LangNameLabel.Text = LanguageManager.Instance.GetResource("AppShellLanguageCzech");
                }
                else if (lang.ToLower().Equals("de"))
                {
                    LangNameLabel.Text = LanguageManager.Instance.GetResource("AppShellLanguageGerman");
                }
                else if (lang.ToLower().Equals("en"))
                {
                    LangNameLabel.Text = LanguageManager.Instance.GetResource("AppShellLanguageEnglish");
                }
                else if (lang.ToLower().Equals("fr"))
                {
                    LangNameLabel.Text = LanguageManager.Instance.GetResource("AppShellLanguageFrench");
                }
                else if (lang.ToLower().Equals("nl"))
                {
                    LangNameLabel.Text = LanguageManager.Instance.GetResource("AppShellLanguageDutch");
                }
                else if (lang.ToLower().Equals("pl"))
                {
                    LangNameLabel.Text = LanguageManager.Instance.GetResource("AppShellLanguagePolish");
                }
                else if (lang.ToLower().Equals("ro"))
                {
                    LangNameLabel.Text = LanguageManager.Instance.GetResource("AppShellLanguageRomanian");
                }
                else if (lang.ToLower().Equals("tr"))
                {
                    LangNameLabel.Text = LanguageManager.Instance.GetResource("AppShellLanguageTurkish");
                }
                else if (lang.ToLower().Equals("uk"))
                {
                    LangNameLabel.Text = LanguageManager.Instance.GetResource("AppShellLanguageUkrainian");
                }
            }
            catch (Exception ex)
            {
                Track.Exception(methodName, ex);
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var methodName = $"{this}.{nameof(TapGestureRecognizer_Tapped)}";
            try
            {
                if (Shell.Current.FlyoutIsPresented == true)
                {
                    Shell.Current.FlyoutIsPresented = false;
                }

                // The page is reached by a route named after its class. The returned task is not
                // awaited, so this catch sees only exceptions thrown before the call returns.
                Shell.Current.GoToAsync(nameof(Features.Language.Views.LangSwitcherPage));
            }
            catch (Exception ex)
            {
                Track.Exception(methodName, ex);
            }
        }

        private void OnLanguageResourcesLoaded(LanguageResourcesLoadedEvent e)
        {
            var methodName = $"{this}.{nameof(OnLanguageResourcesLoaded)}";
            try
            {
                // Re-reads the culture that the language change produced and redraws the flag and
                // label.
                UpdateSwitcher();
            }

            catch (Exception ex)
            {
                Track.Exception(methodName, ex);
            }
        }
    }
}
