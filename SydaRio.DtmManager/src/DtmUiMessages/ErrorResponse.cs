using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Response describing an error.
  /// </summary>
  [DataContract]
  public class ErrorResponse : DtmResponseMessage
  {
    /// <summary>
    /// Creates an ErrorResponse.
    /// </summary>
    public ErrorResponse()
    {
    }

    /// <summary>
    /// Creates an ErrorResponse.
    /// </summary>
    /// <param name="errorDescription">The error description.</param>
    public ErrorResponse(string errorDescription)
    {
      // The parameterless constructor leaves the description null.
      this.ErrorDescription = errorDescription;
    }

    /// <summary>
    /// The error description.
    /// </summary>
    [DataMember]
    public string ErrorDescription { get; set; }
  }
}
