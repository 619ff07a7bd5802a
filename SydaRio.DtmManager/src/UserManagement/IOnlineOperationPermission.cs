namespace SydaRio.DtmManager.UserManagement
{
  /// <summary>
  /// Indicates if the current user is allowed to perform online operation types
  /// </summary>
  public interface IOnlineOperationPermission
  {
    /// <summary>
    /// Indicates if logged in user has the permission to upload data from device.
    /// </summary>
    /// <returns>True if the user has, otherwise false</returns>
    bool CanPerformUpload();

    /// <summary>
    /// Indicates if logged in user has the permission to download data to the device.
    /// </summary>
    /// <returns>True if the user has, otherwise false</returns>
    bool CanPerformDownload();
  }
}
