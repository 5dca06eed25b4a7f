using DravaVo.Features.Language;

namespace DravaVo
{
    /// <summary>
    /// Texts for code-behind: the loaded translation of a key, "" when it is not loaded.
    /// </summary>
    public static class StyleHelper
    {
        public static string Translate(string key)
        {
            return LanguageManager.Instance.GetResource(key);
        }
    }
}
