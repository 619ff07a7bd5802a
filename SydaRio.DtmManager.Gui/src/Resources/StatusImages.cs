using System.Drawing;

namespace SydaRio.DtmManager.Gui.Resources
{
	/// <summary>
	/// The parameter state icons read by StateToImageConverter. The first commit holds no image
	/// files, so each one is a blank transparent 16x16 placeholder. Every get returns a new bitmap,
	/// as a resource manager does, because the converter disposes the bitmap it gets.
	/// </summary>
	internal static class StatusImages
	{
		internal static Bitmap ValueIsChangedByUser { get { return CreatePlaceholder(); } }

		internal static Bitmap DynamicValue { get { return CreatePlaceholder(); } }

		internal static Bitmap InsecureValue { get { return CreatePlaceholder(); } }

		internal static Bitmap InvalidValue { get { return CreatePlaceholder(); } }

		private static Bitmap CreatePlaceholder()
		{
			// A new 32 bpp ARGB bitmap starts with every pixel transparent.
			return new Bitmap(16, 16, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		}
	}
}
