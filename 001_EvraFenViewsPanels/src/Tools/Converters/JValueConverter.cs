/*
 * A one-way WPF converter for displaying JSON.NET leaf values: a string is wrapped in double
 * quotes, a JSON null becomes the text "Null", and every other value passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Newtonsoft.Json.Linq;

namespace EvraFen.Views.Panels.Tools.Converters
{
    public sealed class JValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var json = value as JValue;
            // Non-JValue input, such as objects, arrays or plain values, is returned as it is.
            if (json == null) return value;
            switch (json.Type)
            {
                case JTokenType.String:
                    // For example, a string token abc displays as "abc" with its quotes.
                    return "\"" + json.Value + "\"";
                case JTokenType.Null:
                    return "Null";
                default: return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException(GetType().Name + " can only be used for one way conversion.");
        }
    }
}
