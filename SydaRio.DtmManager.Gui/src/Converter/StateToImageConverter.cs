/*
 * Maps a ParameterState binding value to a WPF image of the matching status icon, and returns null
 * for non-state values or unlisted states. The chosen GDI+ bitmap is turned into a native HBITMAP
 * and copied into a BitmapSource. The finally block then frees the handle and disposes the bitmap.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using Gdi = System.Drawing;
using SydaRio.DtmManager.ParameterExposure;
using SydaRio.DtmManager.Gui.Resources;

namespace SydaRio.DtmManager.Gui.Converter
{
	public class StateToImageConverter : IValueConverter
	{
		/// <summary>
		/// Frees the HBITMAP created by GetHbitmap, which the garbage collector does not release.
		/// </summary>
		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteObject(IntPtr hObject);

		public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is ParameterState == false)
				return null;

			ParameterState state = (ParameterState)value;

			Gdi.Bitmap stateImage = null;
			IntPtr nativeBmpHandle = IntPtr.Zero;
			try
			{ 
			// States without a case leave stateImage null, so the method returns null.
			switch (state)
			{
				case ParameterState.Changed:
					stateImage = StatusImages.ValueIsChangedByUser;
					break;
				case ParameterState.Dynamic:
					stateImage = StatusImages.DynamicValue;
					break;
				case ParameterState.Insecure:
					stateImage = StatusImages.InsecureValue;
					break;
				case ParameterState.Invalid:
					stateImage = StatusImages.InvalidValue;
					break;
				default:
					break;
			}

			if (stateImage != null)
			{
					nativeBmpHandle = stateImage.GetHbitmap();
					// The finally block runs after this source is built, so the handle is deleted
					// before the caller gets the result.
					BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(nativeBmpHandle,
						IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
					return source;
			} //if
			else
			{
				return null;
				}//else
			}//try
			finally
			{
				if (nativeBmpHandle != IntPtr.Zero)
					DeleteObject(nativeBmpHandle);

				if (stateImage != null)
					stateImage.Dispose(); 

			}//finally
		}//function

		public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
		{
			// The binding is one-way, so an image cannot be mapped back to a state.
			throw new NotSupportedException();
		}
	}
}
