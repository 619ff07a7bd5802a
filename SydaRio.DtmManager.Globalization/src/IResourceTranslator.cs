using System;
using System.Globalization;

namespace SydaRio.DtmManager.Globalization
{
    /// <summary>
    /// Translates the tokens of one resource module into strings of a culture.
    /// </summary>
    public interface IResourceTranslator
    {
        event EventHandler CurrentCultureChanged;

        string ResourceModule { get; }

        CultureInfo CurrentCulture { get; set; }

        string TranslateString(string token);

        string TranslateString(string token, CultureInfo culture);
    }
}
