/*
 * Holds one numeric property identifier, 60, as a constant.
 */
namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    public class AliasPropertyIds
    {
        public const ushort Alias = 60;
    }
}
