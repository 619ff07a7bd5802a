/*
 * Converts between bool and Visibility for WPF bindings: true gives Visible, and false or null
 * give Collapsed. Converting back, only Visible gives true. Types are checked exactly, and any
 * mismatch throws InvalidOperationException instead of falling back to a default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SydaRio.DtmManager.Gui.Converter
    {
    public class BoolToVisibilityConverter : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
            // targetType must be exactly Visibility, so a binding whose target asks for object or
            // any other type throws.
            if (targetType != typeof(Visibility))
                {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Target type must be {0}", typeof(Visibility).FullName));
                }
            if (value == null)
                {
                return Visibility.Collapsed;
                }
            // The exact GetType comparison rejects every non-bool source, such as a string "True"
            // or an integer.
            if (value.GetType() != typeof(bool))
                {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Source type must be {0}", typeof(bool).FullName));
                }
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
            }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            if (targetType != typeof(bool))
                {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Target type must be {0}", typeof(bool).FullName));
                }

            if (value == null)
                {
                return false;
                }

            if (value.GetType() != typeof(Visibility))
                {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Source type must be {0}", typeof(Visibility).FullName));
                }

            // Hidden and Collapsed both map back to false.
            return (Visibility)value == Visibility.Visible;
            }
        }
    }
