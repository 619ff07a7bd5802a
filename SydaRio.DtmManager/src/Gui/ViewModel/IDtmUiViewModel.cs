using Fdt.Dtm.CommonComponent.Contract.UserInterface;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// Aggregates the contracts a page needs from its hosting user interface: operation tracking,
  /// request sending, resources, culture, cover window, translators and synchronisation.
  /// </summary>
  public interface IDtmUiViewModel
    : IRunningOperation, IUiRequestSender, SydaRio.DtmManager.Globalization.IResourceProvider, ICurrentCultureInfo,
      ICoverWindowService, IResourceTranslatorManager, ISyncOperationManager
  {
    /// <summary>
    /// Gets the user interface function component
    /// </summary>
    /// <value>The user interface function component</value>
    IUserInterfaceFunctionComponent UserInterfaceFunctionComponent { get; }

    /// <summary>Gets the operation mode of device type..</summary>
    /// <value>The operation mode of device type.</value>
    OperationMode OperationMode { get; }

    /// <summary>
    /// Gets the DtmUi's current function UI's state.
    /// </summary>
    UiFunctionState UiFunctionCurrentState { get; }

    /// <summary>
    /// Disables the dtm ui.
    /// </summary>
    void DisableDtmUi();

    /// <summary>
    /// Enables the dtm ui.
    /// </summary>
    void EnableDtmUi();
  }
}
