// Stand-in for Crowdin.Xamarin.Forms (not served): the bundled .resx strings of the current culture go into the
// resource dictionary; Crowdin's distribution cannot be reached, so the hosted strings add nothing.
using System.Collections;
using System.Globalization;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Crowdin.Xamarin.Forms
{
    public class CrowdinOptions
    {
        public string DistributionHash { get; set; }

        public string FileName { get; set; }
    }

    public static class DynamicResourcesLoader
    {
        public static CrowdinOptions GlobalOptions { get; } = new CrowdinOptions();

        public static CultureInfo CurrentCulture { get; set; } = CultureInfo.CurrentUICulture;

        /// <summary>Puts every string of the resources, in the current culture (else the neutral one), into the dictionary.</summary>
        public static void LoadStaticStrings(ResourceManager resourceManager, ResourceDictionary dictionary)
        {
            var neutral = resourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            foreach (DictionaryEntry entry in neutral)
            {
                if (entry.Value is string)
                    dictionary[(string)entry.Key] = resourceManager.GetString((string)entry.Key, CurrentCulture);
            }
        }

        public static Task LoadCrowdinStrings(string fileName, ResourceDictionary dictionary)
        {
            return Task.CompletedTask;
        }
    }
}
