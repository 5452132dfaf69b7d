/*
 * One-way binding converter that shows "N/A" in place of a zero number and passes every other
 * value through unchanged.
 */
using System;

using System.Windows;
using System.Windows.Data;

namespace CoCheckApp
{
    public class ZeroToNAConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToInt32 turns null into 0 and rounds fractional numbers, so null and 0.4
            // both display N/A, while a non-numeric string throws.
            int i = System.Convert.ToInt32(value);

            if (i == 0) return "N/A";

            return value;
        }
    }

}
