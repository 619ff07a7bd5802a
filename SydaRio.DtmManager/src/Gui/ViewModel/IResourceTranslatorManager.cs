/*
 * Registers and unregisters resource translators; removal works either by instance or by module
 * name string.
 */
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  public interface IResourceTranslatorManager
  {
    void AddResouceTranslator(IResourceTranslator resourceTranslator);
    void RemoveResourceTranslator(IResourceTranslator resourceTranslator);
    void RemoveResourceTranslator(string resourceModule);
  }
}
