/*
 * Builds a report document string from ExecutableReportInfo, taking a cancellation token and a
 * progress callback.
 */
using Fdt;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace SydaRio.DtmManager.ParameterExposure.Reporting
{
  public interface IReportDocumentGenerator
  {
    string GenerateReportDocument(ExecutableReportInfo executableReportInfo,
      DtmOperationCancellationToken cancellationToken, ProgressCallback progress);
  }
}
