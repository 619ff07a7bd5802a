using System.Globalization;

namespace SydaRio.DtmManager.Globalization
{
    /// <summary>
    /// Gives the translators of the resource modules and translates resource tokens with them.
    /// </summary>
    public interface IResourceProvider
    {
        IResourceTranslator GetDefaultTranslator();

        IResourceTranslator GetTranslator(string resourceModule);

        string TranslateToken(ResourceToken token);

        string TranslateToken(ResourceToken token, CultureInfo culture);
    }
}
