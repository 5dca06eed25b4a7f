/*
 * Keeps the app's UI language and its translated strings in step with the culture held by
 * DynamicResourcesLoader. Init sets the loader's options, then either applies the language saved
 * under the "language" key through SwitchLanguage or reloads resources for the current culture.
 * SwitchLanguage maps a two-letter code to a fixed regional culture, saves it and queues
 * ReloadLanguageResources on a background task. ReloadLanguageResources falls back to German for
 * unsupported codes and copies the culture to Gateway. On the main thread it then fills
 * Application.Current.Resources, downloading hosted translations when online, and publishes
 * LanguageResourcesLoadedEvent when done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Crowdin.Xamarin.Forms;
using EventBus;
using TortaRex;
using DravaVo.Resources;
using VelvaRia;
using VelvaRia.Events;
using Xamarin.Forms;

namespace DravaVo.Features.Language
{
  public class LanguageManager
  {
    /// <summary>
    /// Entries are matched against CultureInfo.TwoLetterISOLanguageName, so they must be lowercase
    /// two-letter codes. A new language also needs its own branch in SwitchLanguage and
    /// TrackCurrentLanguage, which do not read this list.
    /// </summary>
    private static readonly List<string> SupportedLanguages = new List<string> { "cs", "de", "en", "fr", "nl", "pl", "ro", "tr", "uk" };

    private static LanguageManager _instance;
    private static readonly object _syncRoot = new Object();

    public static LanguageManager Instance
    {
      get
      {
        // The lock ensures that concurrent first calls create a single instance; reading it after
        // the lock is fine because it is never reassigned once set.
        lock (_syncRoot)
        {
          if (_instance == null)
          {
            _instance = new LanguageManager();
          }
        }
        return _instance;
      }
    }

    /// <summary>
    /// This reads straight through to the loader, so it reflects both SwitchLanguage changes and
    /// the German fallback.
    /// </summary>
    public CultureInfo CurrentCulture => DynamicResourcesLoader.CurrentCulture;

    private LanguageManager()
    {
    }

    public void Init()
    {
      string tag = $"{this}.Init";
      try
      {
        // These options are set before any reload is queued below, so every load started from Init
        // sees them.
        DynamicResourcesLoader.GlobalOptions.DistributionHash = DravaVo.Resources.Crowdin.DiestributionHash;
        DynamicResourcesLoader.GlobalOptions.FileName = "Translations.resx";
        
        string language = Gateway.Instance.Storage.LocalDrive.LoadGeneralItem("language");
        // With no saved choice, the loader's current culture is reloaded on a background task that
        // is not awaited. Init returns before strings are loaded, so consumers should wait for
        // LanguageResourcesLoadedEvent.
        if (string.IsNullOrEmpty(language))
        {
          Task.Factory.StartNew(ReloadLanguageResources);
        }
        else
        {
          // A saved code goes through SwitchLanguage, which still triggers a reload when the code
          // matches the current culture.
          SwitchLanguage(language);
        }
      }
      catch (Exception ex)
      {
        // Errors are only logged, so startup continues with whatever resources are already
        // present.
        Track.Exception(tag, ex);
      }
    }

    public void ReloadLanguageResources()
    {
      string tag = $"{this}.ReloadLanguageResources";
      try
      {
        Track.Info(tag, $"Current Language: {DynamicResourcesLoader.CurrentCulture.Name}");

        string langCode = DynamicResourcesLoader.CurrentCulture.TwoLetterISOLanguageName;
        // For example, a culture of "es-ES" gives "es", which is not listed, so the culture
        // becomes de-DE. The code "de" is saved, and the next Init takes the SwitchLanguage path
        // instead.
        if (!SupportedLanguages.Contains(langCode))
        {
          CultureInfo nativeLang = new CultureInfo("de-DE");
          if (nativeLang != null && nativeLang.TwoLetterISOLanguageName.Equals("de"))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguageGerman);
            DynamicResourcesLoader.CurrentCulture = nativeLang;
            langCode = nativeLang.TwoLetterISOLanguageName;
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", "de");
          }
        }

        // This is set after the fallback, so Gateway sees the same culture the strings are loaded
        // for.
        Gateway.Instance.CurrentCulture = DynamicResourcesLoader.CurrentCulture;
#pragma warning disable CS4014
        // Resources are changed on the UI thread, and the returned task is not awaited, with
        // CS4014 suppressed. Exceptions inside the lambda are caught by its own handler, not by
        // the outer one.
        Device.BeginInvokeOnMainThread(async () =>
        {
          try
          {
            // Bundled strings are applied first, so keys have values even when the online load is
            // skipped or fails partway.
            DynamicResourcesLoader.LoadStaticStrings(Translations.ResourceManager, Application.Current.Resources);

            if (Gateway.Instance.IsOnline)
            {
              // The hosted file name is built from the two-letter code chosen above. For example,
              // "fr" gives "Translations.fr.resx". When offline, only the bundled static strings
              // from the line above are applied.
              await DynamicResourcesLoader.LoadCrowdinStrings($"Translations.{langCode}.resx", Application.Current.Resources);
            }
            // This is published offline as well, but not when an exception is thrown before this
            // line.
            MessageBus.Instance.Publish(new LanguageResourcesLoadedEvent(true));
          }
          catch (Exception ex)
          {
            Track.Exception(tag, ex);
          }
        });
#pragma warning restore CS4014
      }
      catch (Exception ex)
      {
        Track.Exception(tag, ex);
      }
    }

    /// <summary>
    /// A null or empty code is ignored. A code equal to the current one only reloads, with no save
    /// and no offers refresh. A code with no branch below, such as "es", changes nothing.
    /// </summary>
    public void SwitchLanguage(string langCode)
    {
      string tag = $"{this}.SwitchLanguage";
      try
      {
        if (string.IsNullOrEmpty(langCode))
        {
          return;
        }

        string curLang = DynamicResourcesLoader.CurrentCulture.TwoLetterISOLanguageName;
        if (langCode.Equals(curLang))
        {
          Task.Factory.StartNew(ReloadLanguageResources);
          return;
        }

        if (langCode.Equals("cs"))
        {
          // Every branch follows the same order: track, save, set the culture, queue the reload,
          // then flag offers. The culture must be set before the reload is queued, because
          // ReloadLanguageResources reads it to choose which file to load.
          CultureInfo langCS = new CultureInfo("cs-CZ");
          if (langCS != null && langCS.TwoLetterISOLanguageName.Equals(langCode))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguageCzech);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", langCode);

            DynamicResourcesLoader.CurrentCulture = langCS;
            Task.Factory.StartNew(ReloadLanguageResources);

            // This is flagged only on a real language change, not on the same-language reload
            // path.
            Gateway.Instance.OffersRequireRefresh = true;
          }
        }
        else if (langCode.Equals("de"))
        {
          CultureInfo langDE = new CultureInfo("de-DE");
          if (langDE != null && langDE.TwoLetterISOLanguageName.Equals(langCode))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguageGerman);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", langCode);

            DynamicResourcesLoader.CurrentCulture = langDE;
            Task.Factory.StartNew(ReloadLanguageResources);

            Gateway.Instance.OffersRequireRefresh = true;
          }
        }
        else if (langCode.Equals("en"))
        {
          CultureInfo langEN = new CultureInfo("en-US");
          if (langEN != null && langEN.TwoLetterISOLanguageName.Equals(langCode))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguageEnglish);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", langCode);

            DynamicResourcesLoader.CurrentCulture = langEN;
            Task.Factory.StartNew(ReloadLanguageResources);

            Gateway.Instance.OffersRequireRefresh = true;
          }
        }
        else if (langCode.Equals("fr"))
        {
          CultureInfo langFR = new CultureInfo("fr-FR");
          if (langFR != null && langFR.TwoLetterISOLanguageName.Equals(langCode))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguageFrench);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", langCode);

            DynamicResourcesLoader.CurrentCulture = langFR;
            Task.Factory.StartNew(ReloadLanguageResources);

            Gateway.Instance.OffersRequireRefresh = true;
          }
        }
        else if (langCode.Equals("nl"))
        {
          CultureInfo langNL = new CultureInfo("nl-NL");
          if (langNL != null && langNL.TwoLetterISOLanguageName.Equals(langCode))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguageDutch);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", langCode);

            DynamicResourcesLoader.CurrentCulture = langNL;
            Task.Factory.StartNew(ReloadLanguageResources);

            Gateway.Instance.OffersRequireRefresh = true;
          }
        }
        else if (langCode.Equals("pl"))
        {
          CultureInfo langPL = new CultureInfo("pl-PL");
          if (langPL != null && langPL.TwoLetterISOLanguageName.Equals(langCode))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguagePolisch);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", langCode);

            DynamicResourcesLoader.CurrentCulture = langPL;
            Task.Factory.StartNew(ReloadLanguageResources);

            Gateway.Instance.OffersRequireRefresh = true;
          }
        }
        else if (langCode.Equals("ro"))
        {
          CultureInfo langRO = new CultureInfo("ro-RO");
          if (langRO != null && langRO.TwoLetterISOLanguageName.Equals(langCode))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguageRomanian);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", langCode);

            DynamicResourcesLoader.CurrentCulture = langRO;
            Task.Factory.StartNew(ReloadLanguageResources);

            Gateway.Instance.OffersRequireRefresh = true;
          }
        }
        else if (langCode.Equals("tr"))
        {
          CultureInfo langTR = new CultureInfo("tr-TR");
          if (langTR != null && langTR.TwoLetterISOLanguageName.Equals(langCode))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguageTurkish);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", langCode);

            DynamicResourcesLoader.CurrentCulture = langTR;
            Task.Factory.StartNew(ReloadLanguageResources);

            Gateway.Instance.OffersRequireRefresh = true;
          }
        }
        else if (langCode.Equals("uk"))
        {
          // Ukrainian's ISO code is "uk", so it maps to uk-UA here.
          CultureInfo langUK = new CultureInfo("uk-UA");
          if (langUK != null && langUK.TwoLetterISOLanguageName.Equals(langCode))
          {
            TrackLangChangeEvent(CustomEvents.NewLanguageUkrainian);
            Gateway.Instance.Storage.LocalDrive.SaveGeneralItem("language", langCode);

            DynamicResourcesLoader.CurrentCulture = langUK;
            Task.Factory.StartNew(ReloadLanguageResources);

            Gateway.Instance.OffersRequireRefresh = true;
          }
        }
      }
      catch (Exception ex)
      {
        Track.Exception(tag, ex);
      }
    }

    /// <summary>
    /// This sends one analytics event for the current two-letter code. A code outside the nine
    /// branches sends nothing.
    /// </summary>
    public void TrackCurrentLanguage()
    {
      string tag = $"{this}.TrackCurrentLanguage";
      try
      {
        string curLang = DynamicResourcesLoader.CurrentCulture.TwoLetterISOLanguageName;
        if (curLang.Equals("cs"))
        {
          Analytics.Instance.OnCustomEvent(CustomEvents.CurrentLanguageCzech, null);
        }
        else if (curLang.Equals("de"))
        {
          Analytics.Instance.OnCustomEvent(CustomEvents.CurrentLanguageGerman, null);
        }
        else if (curLang.Equals("en"))
        {
          Analytics.Instance.OnCustomEvent(CustomEvents.CurrentLanguageEnglish, null);
        }
        else if (curLang.Equals("fr"))
        {
          Analytics.Instance.OnCustomEvent(CustomEvents.CurrentLanguageFrench, null);
        }
        else if (curLang.Equals("nl"))
        {
          Analytics.Instance.OnCustomEvent(CustomEvents.CurrentLanguageDutch, null);
        }
        else if (curLang.Equals("pl"))
        {
          Analytics.Instance.OnCustomEvent(CustomEvents.CurrentLanguagePolish, null);
        }
        else if (curLang.Equals("ro"))
        {
          Analytics.Instance.OnCustomEvent(CustomEvents.CurrentLanguageRomanian, null);
        }
        else if (curLang.Equals("tr"))
        {
          Analytics.Instance.OnCustomEvent(CustomEvents.CurrentLanguageTurkish, null);
        }
        else if (curLang.Equals("uk"))
        {
          Analytics.Instance.OnCustomEvent(CustomEvents.CurrentLanguageUkrainian, null);
        }
      }
      catch (Exception ex)
      {
        Track.Exception(tag, ex);
      }
    }

    /// <summary>
    /// Values come from the resources filled by ReloadLanguageResources, so before the first load
    /// finishes, a lookup may find no key and return an empty string.
    /// </summary>
    public string GetResource(string key)
    {
      if (Application.Current.Resources.ContainsKey(key))
      {
        // ReSharper disable once SuspiciousTypeConversion.Global
        return (string)Application.Current.Resources[key];
      }
      return "";
    }
    
    /// <summary>
    /// Analytics failures never interrupt a language change: InvalidOperationException is logged as
    /// a warning, and anything else is logged as an exception.
    /// </summary>
    private void TrackLangChangeEvent(string eventKey)
    {
      string tag = $"{this}.TrackLangChangeEvent";
      try
      {
        Analytics.Instance.OnCustomEvent(eventKey, null);
      }
      catch (InvalidOperationException ioex)
      {
        Track.Warning(tag, ioex.Message);
      }
      catch (Exception ex)
      {
        Track.Exception(tag, ex);
      }
    }
  }
}
