using System.Windows;
using System.Windows.Controls;

namespace SydaRio.DtmManager.Gui.Controls
{
	/// <summary>
	/// View object that is displayed to the user while DtmManager is uploading parameter values to the transmitter. 
	/// </summary>
	public class InitialUploadProgressView : Control
	{
		/// <summary>
		/// Static constructor
		/// </summary>
		static InitialUploadProgressView()
		{
			//This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(InitialUploadProgressView), new FrameworkPropertyMetadata(typeof(InitialUploadProgressView)));
		}
	}
}
