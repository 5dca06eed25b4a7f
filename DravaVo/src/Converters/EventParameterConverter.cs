using System;
using System.Globalization;
using DravaVo.Base;
using Xamarin.Forms;

namespace DravaVo.Converters
{
    /// <summary>
    /// Used by EventToCommandBehavior: wraps the element that raised the event (the value) for the command.
    /// </summary>
    public class EventParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new EventParameterObject { Sender = value };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
