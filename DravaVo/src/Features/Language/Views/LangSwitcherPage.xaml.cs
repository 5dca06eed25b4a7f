/*
 * Shows a language picker that marks the current language with a selected icon, lets the user tap
 * a frame to switch language, and closes itself once the new language resources are loaded. On
 * appearing, it reads the two-letter code of the current culture, shows the matching icon and
 * subscribes to the message bus for the resources-loaded event. On disappearing, it unsubscribes
 * with the token saved in the field. A tap maps the frame's AutomationId to a culture code,
 * updates the icons and asks the language manager to switch; the bus event then pops the page on
 * the main thread. Each handler reports exceptions to the tracker instead of rethrowing.
 */
#region USINGS

using EventBus;
using EventBus.Interfaces;
using DravaVo.Base.Views;
using VelvaRia.Events;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Extensions.Svg;
using Xamarin.Forms.Xaml;

#endregion USINGS


namespace DravaVo.Features.Language.Views
{
    public partial class LangSwitcherPage : BaseContentPage
    {
        #region FIELDS
        /// <summary>
        /// Holds the token from the bus subscription made in OnAppearing, and OnDisappearing passes
        /// it back to UnSubscribe. Each appearance overwrites it with a new token, so it always
        /// refers to the latest subscription.
        /// </summary>
        private  ISubscription<LanguageResourcesLoadedEvent> LangResourcesLoadedSub;
        #endregion FIELDS

        #region CONSTRUCTOR
        public LangSwitcherPage()
        {
            // Builds the elements defined in XAML, including the frames and the nine selected-icon
            // views the handlers change; those fields are null until this runs.
            InitializeComponent();
        }
        #endregion CONSTRUCTOR

        #region LIFECYCLES
        protected override void OnAppearing()
        {
            // Builds a tag for exception tracking from this page's ToString plus the method name;
            // each handler below uses the same pattern.
            var Me = $"{this}.{nameof(OnAppearing)}";

            try
            {
                base.OnAppearing();

                // Only the two-letter ISO code is compared, so regional cultures such as de-AT or
                // en-GB also select the German or English icon.
                String CurrentCulture = LanguageManager.Instance.CurrentCulture.TwoLetterISOLanguageName;

                // Only the matching icon is made visible here, and the others keep whatever
                // visibility they already had. A code outside the nine listed shows no icon.
                if (CurrentCulture.Equals("cs"))
                {
                    CzechSelectedIcon.IsVisible = true;
                }
                else if (CurrentCulture.Equals("de"))
                {
                    GermanSelectedIcon.IsVisible = true;
                }
                else if (CurrentCulture.Equals("en"))
                {
                    EnglishSelectedIcon.IsVisible = true;
                }
                else if (CurrentCulture.Equals("fr"))
                {
                    FrenchSelectedIcon.IsVisible = true;
                }
                else if (CurrentCulture.Equals("nl"))
                {
                    DutchSelectedIcon.IsVisible = true;
                }
                else if (CurrentCulture.Equals("pl"))
                {
                    PolishSelectedIcon.IsVisible = true;
                }
                else if (CurrentCulture.Equals("ro"))
                {
                    RomanianSelectedIcon.IsVisible = true;
                }
                else if (CurrentCulture.Equals("tr"))
                {
                    TurkishSelectedIcon.IsVisible = true;
                }
                else if (CurrentCulture.Equals("uk"))
                {
                    UkrainianSelectedIcon.IsVisible = true;
                }

                // The page subscribes on each appearance and releases the subscription in
                // OnDisappearing, so it reacts to loaded resources only while shown. If anything
                // above throws, this line is skipped and no subscription is made.
                this.LangResourcesLoadedSub = MessageBus.Instance.Subscribe<LanguageResourcesLoadedEvent>(this.OnLanguageResourcesLoaded);
            }
            catch (Exception e)
            {
                VelvaRia.Track.Exception(Me, e);
            }
        }

        protected override void OnDisappearing()
        {
            var Me = $"{this}.{nameof(OnDisappearing)}";

            try
            {
                base.OnDisappearing();

                // Releases the subscription stored in OnAppearing, so later resources-loaded
                // events no longer reach this page's handler.
                MessageBus.Instance.UnSubscribe<LanguageResourcesLoadedEvent>(this.LangResourcesLoadedSub);
            }
            catch (Exception e)
            {
                VelvaRia.Track.Exception(Me, e);
            }
        }
        #endregion LIFECYCLES

        #region DATA EVENTS
        /// <summary>
        /// Tap handler for the language frames. Each frame's AutomationId is a language name
        /// followed by "Frame". For example, "GermanFrame" becomes "German" and then "de", which
        /// shows only the German icon and is passed to SwitchLanguage.
        /// </summary>
        private void LanguageSelected(object sender, EventArgs e)
        {
            var Me = $"{this}.{nameof(LanguageSelected)}";

            try
            {
                Frame FrameTapped = sender as Frame;

                // Taps from anything other than a Frame are ignored, leaving icons and language
                // unchanged.
                if (FrameTapped == null)
                {
                    return;
                }

                // A null AutomationId makes Replace throw, which lands in the catch below with
                // nothing changed.
                String? CultureString = FrameTapped.AutomationId.Replace("Frame", "");

                // Stays empty if the name matches none of the nine languages; then no icon
                // changes, and the empty value is still passed to SwitchLanguage.
                String Culture = "";

                if (CultureString.Equals("Czech"))
                {
                    Culture = "cs";
                }
                else if (CultureString.Equals("German"))
                {
                    Culture = "de";
                }
                else if (CultureString.Equals("English"))
                {
                    Culture = "en";
                }
                else if (CultureString.Equals("French"))
                {
                    Culture = "fr";
                }
                else if (CultureString.Equals("Dutch"))
                {
                    Culture = "nl";
                }
                else if (CultureString.Equals("Polish"))
                {
                    Culture = "pl";
                }
                else if (CultureString.Equals("Romanian"))
                {
                    Culture = "ro";
                }
                else if (CultureString.Equals("Turkish"))
                {
                    Culture = "tr";
                }
                else if (CultureString.Equals("Ukrainian"))
                {
                    Culture = "uk";
                }

                // Each branch sets all nine icons so that exactly one is visible, clearing any
                // mark left by OnAppearing or an earlier tap. The icons change before the switch
                // is requested, so the mark moves at once.
                if (Culture.Equals("cs"))
                {
                    CzechSelectedIcon.IsVisible = true;
                    GermanSelectedIcon.IsVisible = false;
                    EnglishSelectedIcon.IsVisible = false;
                    FrenchSelectedIcon.IsVisible = false;
                    DutchSelectedIcon.IsVisible = false;
                    PolishSelectedIcon.IsVisible = false;
                    RomanianSelectedIcon.IsVisible = false;
                    TurkishSelectedIcon.IsVisible = false;
                    UkrainianSelectedIcon.IsVisible = false;
                }
                else if (Culture.Equals("de"))
                {
                    CzechSelectedIcon.IsVisible = false;
                    GermanSelectedIcon.IsVisible = true;
                    EnglishSelectedIcon.IsVisible = false;
                    FrenchSelectedIcon.IsVisible = false;
                    DutchSelectedIcon.IsVisible = false;
                    PolishSelectedIcon.IsVisible = false;
                    RomanianSelectedIcon.IsVisible = false;
                    TurkishSelectedIcon.IsVisible = false;
                    UkrainianSelectedIcon.IsVisible = false;
                }
                else if (Culture.Equals("en"))
                {
                    CzechSelectedIcon.IsVisible = false;
                    GermanSelectedIcon.IsVisible = false;
                    EnglishSelectedIcon.IsVisible = true;
                    FrenchSelectedIcon.IsVisible = false;
                    DutchSelectedIcon.IsVisible = false;
                    PolishSelectedIcon.IsVisible = false;
                    RomanianSelectedIcon.IsVisible = false;
                    TurkishSelectedIcon.IsVisible = false;
                    UkrainianSelectedIcon.IsVisible = false;
                }
                else if (Culture.Equals("fr"))
                {
                    CzechSelectedIcon.IsVisible = false;
                    GermanSelectedIcon.IsVisible = false;
                    EnglishSelectedIcon.IsVisible = false;
                    FrenchSelectedIcon.IsVisible = true;
                    DutchSelectedIcon.IsVisible = false;
                    PolishSelectedIcon.IsVisible = false;
                    RomanianSelectedIcon.IsVisible = false;
                    TurkishSelectedIcon.IsVisible = false;
                    UkrainianSelectedIcon.IsVisible = false;
                }
                else if (Culture.Equals("nl"))
                {
                    CzechSelectedIcon.IsVisible = false;
                    GermanSelectedIcon.IsVisible = false;
                    EnglishSelectedIcon.IsVisible = false;
                    FrenchSelectedIcon.IsVisible = false;
                    DutchSelectedIcon.IsVisible = true;
                    PolishSelectedIcon.IsVisible = false;
                    RomanianSelectedIcon.IsVisible = false;
                    TurkishSelectedIcon.IsVisible = false;
                    UkrainianSelectedIcon.IsVisible = false;
                }
                else if (Culture.Equals("pl"))
                {
                    CzechSelectedIcon.IsVisible = false;
                    GermanSelectedIcon.IsVisible = false;
                    EnglishSelectedIcon.IsVisible = false;
                    FrenchSelectedIcon.IsVisible = false;
                    DutchSelectedIcon.IsVisible = false;
                    PolishSelectedIcon.IsVisible = true;
                    RomanianSelectedIcon.IsVisible = false;
                    TurkishSelectedIcon.IsVisible = false;
                    UkrainianSelectedIcon.IsVisible = false;
                }
                else if (Culture.Equals("ro"))
                {
                    CzechSelectedIcon.IsVisible = false;
                    GermanSelectedIcon.IsVisible = false;
                    EnglishSelectedIcon.IsVisible = false;
                    FrenchSelectedIcon.IsVisible = false;
                    DutchSelectedIcon.IsVisible = false;
                    PolishSelectedIcon.IsVisible = false;
                    RomanianSelectedIcon.IsVisible = true;
                    TurkishSelectedIcon.IsVisible = false;
                    UkrainianSelectedIcon.IsVisible = false;
                }
                else if (Culture.Equals("tr"))
                {
                    CzechSelectedIcon.IsVisible = false;
                    GermanSelectedIcon.IsVisible = false;
                    EnglishSelectedIcon.IsVisible = false;
                    FrenchSelectedIcon.IsVisible = false;
                    DutchSelectedIcon.IsVisible = false;
                    PolishSelectedIcon.IsVisible = false;
                    RomanianSelectedIcon.IsVisible = false;
                    TurkishSelectedIcon.IsVisible = true;
                    UkrainianSelectedIcon.IsVisible = false;
                }
                else if (Culture.Equals("uk"))
                {
                    CzechSelectedIcon.IsVisible = false;
                    GermanSelectedIcon.IsVisible = false;
                    EnglishSelectedIcon.IsVisible = false;
                    FrenchSelectedIcon.IsVisible = false;
                    DutchSelectedIcon.IsVisible = false;
                    PolishSelectedIcon.IsVisible = false;
                    RomanianSelectedIcon.IsVisible = false;
                    TurkishSelectedIcon.IsVisible = false;
                    UkrainianSelectedIcon.IsVisible = true;
                }

                // The page stays open after this call and closes only when the bus delivers
                // LanguageResourcesLoadedEvent to OnLanguageResourcesLoaded.
                LanguageManager.Instance.SwitchLanguage(Culture);
            }
            catch (Exception ex)
            {
                VelvaRia.Track.Exception(Me, ex);
            }
        }

        /// <summary>
        /// Closes this page once the requested language resources are loaded, returning to the page
        /// beneath it on the Shell navigation stack.
        /// </summary>
        private void OnLanguageResourcesLoaded(LanguageResourcesLoadedEvent e)
        {
            var Me = $"{this}.{nameof(OnLanguageResourcesLoaded)}";

            try
            {
                // Navigation has to run on the UI thread, so the pop is queued to the main thread
                // whichever thread the bus uses for the callback. The try covers only the queuing,
                // because the pop itself runs later.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Shell.Current.Navigation.PopAsync();
                });
            }
            catch (Exception ex)
            {
                VelvaRia.Track.Exception(Me, ex);
            }
        }

        /// <summary>
        /// Tap handler for the translation credit; it opens the translation service's website in
        /// the system browser.
        /// </summary>
        public void TranslatedWithDeepL_Tapped(object sender, EventArgs e)
        {
            var Me = $"{this}.{nameof(TranslatedWithDeepL_Tapped)}";

            try
            {
                Xamarin.Essentials.Browser.OpenAsync("https://www.deepl.com");
            }
            catch (Exception ex)
            {
                VelvaRia.Track.Exception(Me, ex);
            }
        }
        #endregion DATA EVENTS
    }
}
