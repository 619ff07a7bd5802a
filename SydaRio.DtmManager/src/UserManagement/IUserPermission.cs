/*
 * Combines upload/download, parameter and function permissions, set up from a UserInfo.
 */
using Fdt;

namespace SydaRio.DtmManager.UserManagement
{
  public interface IUserPermission : IOnlineOperationPermission, IParameterAccessPermission, IFunctionPermission
  {
    void SetUpUserPermission(UserInfo userInfo);
  }
}
