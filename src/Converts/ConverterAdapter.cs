/*
 * Each converter turns a bound value's truthiness, taken through the ToBoolean extension, into a
 * string. The strings are visibility names, a connection label, or one of two parameter-supplied
 * values. Every ConvertBack throws NotSupportedException, so these converters support only one-way
 * source-to-target binding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZenviTo.Converts
{
    #region ConverterBolToVisable
    public class ConverterBolToVisable : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.ToBoolean())
            {
                return "Visible";
            }
            else
            {
                return "Collapsed";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion

    #region ConverterNotBolToVisable
    /// <summary>
    /// This is the inverse of ConverterBolToVisable: a true value collapses the element and a false
    /// value shows it.
    /// </summary>
    public class ConverterNotBolToVisable : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.ToBoolean())
            {
                return "Collapsed";
            }
            else
            {
                return "Visible";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion

    #region ConverterConnInfo
    public class ConverterConnInfo : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A true value gives "Connection" and anything else gives "Reconnection".
            if (value.ToBoolean())
            {
                return "Connection";
            }
            else
            {
                return "Reconnection";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion



    #region ConverterIconPacksColor
    public class ConverterIconPacksColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool flag = value.ToBoolean();
            // The parameter holds two values separated by ';', the first for true and the second
            // for false. For example, "Green;Red" gives "Green" for true and "Red" for false. The
            // false case needs the ';' so that a second entry exists.
            string[] stringarr = parameter.ToString().Split(';');
            if (flag)
            {

                return stringarr[0];
            }
            else
            {
                return stringarr[1];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion



}
