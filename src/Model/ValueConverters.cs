/*
 * Provides one-way WPF value converters. Each checks the binding's target type before converting,
 * and ConvertBack always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace DaltaTix.Model
{
    /// <summary>
    /// The target must be bool and the value must be a boxed bool.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
            {
                throw new NotSupportedException();
            }

            return (!(bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();             
        }
    }

    /// <summary>
    /// A null or empty input becomes an empty string; anything else is lowercased with invariant
    /// rules.
    /// </summary>
    public class ToLowerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(string))
            {
                throw new NotSupportedException();
            }
            string val = (string)value;
            if (!string.IsNullOrEmpty(val))
                return val.ToLowerInvariant();
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// The value must be a boxed double, which is turned into a one-decimal string. Values away
    /// from 4 are pushed one step further out and divided by 3: 7 gives (3 + 1) / 3 = "1.3", 5
    /// gives "0.7", 2 gives (-2 - 1) / 3 = "-1.0", and 4 gives "0.0".
    /// </summary>
    public class ExposureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(string))
            {
                throw new NotSupportedException();
            }

            double diff = (double)value - 4;
            if (diff != 0)
            {
                diff = diff > 0 ?  diff + 1 : diff - 1;
                return String.Format("{0:0.0}", diff / 3);
            }
            return "0.0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// True gives Visible. False gives Collapsed when no parameter is passed, and Hidden when any
    /// parameter is passed, whatever its value.
    /// </summary>
    public class ConverterVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a visibility");

            Visibility falseResult =
                parameter == null ? Visibility.Collapsed : Visibility.Hidden;

            return ((bool)value) ? Visibility.Visible : falseResult;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
