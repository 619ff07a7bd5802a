using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary>
  /// Response of the CheckDatasetInitialization. 
  /// Indicates if the dataset has been initialized (false) or if it is initializing at this point and time or if the DTM has 
  /// the feature to initialize itself (true).
  /// </summary>
  [DataContract]
  public class CheckDatasetInitializationResponse : DtmResponseMessage
  {
    /// <summary> Initializes a new instance of the CheckDatasetInitializationResponse class. </summary>
    public CheckDatasetInitializationResponse(bool isInitializingDataset)
    {
      // True means the dataset is being initialized now or the DTM initializes it itself; false
      // means it has already been initialized.
      this.IsInitializingDataset = isInitializingDataset;
    }

    /// <summary/>
    [DataMember]
    public bool IsInitializingDataset { get; private set; }
  }
}
