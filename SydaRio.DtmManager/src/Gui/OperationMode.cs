/*
 * Five operation modes; DirectMode is value zero, so fields default to it.
 */
namespace SydaRio.DtmManager.Gui
{
  public enum OperationMode
  {
    DirectMode,

    BlockMode,

    PageOrientedBlockMode,

    Offline,

    ParameterOrientedMode
  }
}
