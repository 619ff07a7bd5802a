/*
 * Checks the resource translator and the provider that picks one translator per module.
 * Translators take the Texts type as their resource source, and "Hello" is expected to translate
 * to "Hallo" in German. The provider falls back to the default-module translator for a module it
 * does not know. Tokens built from plain text pass through untranslated.
 */
using System.Globalization;
using SydaRio.DtmManager.Globalization;
using Xunit;

namespace Dtm.Tests.Globalization
{
    /// <summary>
    /// Only its type is used. Each translator is built with typeof(Texts), and the German "Hallo"
    /// is expected to be found through it.
    /// </summary>
    public class Texts
    {
    }

    public class ResourceProviderTests
    {
        private static readonly CultureInfo German = new CultureInfo("de");

        [Fact]
        public void TranslatorAnswersInTheGivenCultureAndMarksAnUnknownToken()
        {
            var translator = new ResXResourceTranslator("Module", typeof(Texts), CultureInfo.InvariantCulture);

            Assert.Equal("Hello", translator.TranslateString("Hello"));
            Assert.Equal("Hallo", translator.TranslateString("Hello", German));
            // An unknown token comes back wrapped in parentheses, so a missing translation stays
            // visible instead of showing as empty text.
            Assert.Equal("(Missing)", translator.TranslateString("Missing"));
        }

        [Fact]
        public void TranslatorFollowsItsCurrentCulture()
        {
            var translator = new ResXResourceTranslator("Module", typeof(Texts), CultureInfo.InvariantCulture);
            int changes = 0;
            translator.CurrentCultureChanged += (s, e) => changes++;

            // A single culture change fires CurrentCultureChanged exactly once. A later
            // TranslateString with no culture then answers in the new culture.
            translator.CurrentCulture = German;

            Assert.Equal(1, changes);
            Assert.Equal("Hallo", translator.TranslateString("Hello"));
        }

        [Fact]
        public void ProviderUsesTheModuleTranslatorElseTheDefaultOne()
        {
            var provider = new ResourceProvider();
            var defaultTranslator = new ResXResourceTranslator(ResourceToken.DefaultModule, typeof(Texts), CultureInfo.InvariantCulture);
            var moduleTranslator = new ResXResourceTranslator("Module", typeof(Texts), German);
            provider.RegisterTranslator(defaultTranslator);
            // The DefaultModule translator becomes the fallback, and "Module" gets its own German
            // one.
            provider.RegisterTranslator(moduleTranslator);

            Assert.Same(defaultTranslator, provider.GetDefaultTranslator());
            Assert.Same(moduleTranslator, provider.GetTranslator("Module"));
            Assert.Equal("Hallo", provider.TranslateToken(new ResourceToken("Module", "Hello")));
            // "Other" has no translator of its own, so the default translator answers in its
            // invariant culture.
            Assert.Equal("Hello", provider.TranslateToken(new ResourceToken("Other", "Hello")));
            // An explicit culture overrides the module translator's German.
            Assert.Equal("Hello", provider.TranslateToken(new ResourceToken("Module", "Hello"), CultureInfo.InvariantCulture));
            // A token made from its text alone is expected back unchanged, without the parentheses
            // an unknown token gets.
            Assert.Equal("as is", provider.TranslateToken(new ResourceToken("as is")));
        }
    }
}
