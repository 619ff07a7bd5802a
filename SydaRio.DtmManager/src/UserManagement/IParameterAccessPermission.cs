/*
 * Per-parameter checks for visibility and changeability, plus SetChangeable, each taking an
 * IParameter.
 */
namespace SydaRio.DtmManager.UserManagement
{
  public interface IParameterAccessPermission
  {
    void SetChangeable(SydaRio.DtmManager.Parameter.Types.IParameter parameter);
    bool IsChangeable(SydaRio.DtmManager.Parameter.Types.IParameter parameter);
    bool IsVisible(SydaRio.DtmManager.Parameter.Types.IParameter parameter);
  }
}
