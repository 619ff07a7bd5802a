/*
 * Answers whether access to a function, given by integer id, is granted.
 */
namespace SydaRio.DtmManager.UserManagement
{
  public interface IFunctionPermission
  {
    bool HasAccessToFunction(int functionId);
  }
}
