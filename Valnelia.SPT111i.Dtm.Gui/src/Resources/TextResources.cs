namespace Valnelia.SPT111i.Dtm.Gui.Resources
{
    /// <summary>
    /// Names the UI's texts (TextResources.resx beside it) for a ResXResourceTranslator.
    /// </summary>
    internal class TextResources
    {
    }
}
