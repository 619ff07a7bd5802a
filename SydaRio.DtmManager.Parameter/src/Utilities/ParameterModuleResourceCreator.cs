/*
 * Builds this module's text translator, which reads ResX resources under a fixed base name tied to
 * the TextResources type.
 */
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Resources;

namespace SydaRio.DtmManager.Parameter.Utilities
{
    public static class ParameterModuleResourceCreator
    {
        public static IResourceTranslator CreateResourceTranslator()
        {
            return new ResXResourceTranslator("dtmMANAGER3_Parameter_Core", typeof(TextResources));
        }
    }
}
