using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SydaRio.DtmManager.Globalization
{
    /// <summary>
    /// Translates a token with the translator of its module, else with the default translator
    /// (the one of <see cref="ResourceToken.DefaultModule"/>). A constant token stands for itself; a
    /// property that holds no token (null) translates to null.
    /// </summary>
    public class ResourceProvider : IResourceProvider
    {
        private readonly List<IResourceTranslator> _translators = new List<IResourceTranslator>();

        public void RegisterTranslator(IResourceTranslator resourceTranslator)
        {
            _translators.Add(resourceTranslator);
        }

        public IResourceTranslator GetDefaultTranslator()
        {
            return GetTranslator(ResourceToken.DefaultModule);
        }

        public IResourceTranslator GetTranslator(string resourceModule)
        {
            return _translators.FirstOrDefault(it => it.ResourceModule == resourceModule);
        }

        public string TranslateToken(ResourceToken token)
        {
            if (token == null || token.IsConstant)
                return token?.ConstantValue;

            IResourceTranslator translator = GetTranslator(token.Module) ?? GetDefaultTranslator();
            return translator != null ? translator.TranslateString(token.Token) : token.Token;
        }

        public string TranslateToken(ResourceToken token, CultureInfo culture)
        {
            if (token == null || token.IsConstant)
                return token?.ConstantValue;

            IResourceTranslator translator = GetTranslator(token.Module) ?? GetDefaultTranslator();
            return translator != null ? translator.TranslateString(token.Token, culture) : token.Token;
        }
    }
}
