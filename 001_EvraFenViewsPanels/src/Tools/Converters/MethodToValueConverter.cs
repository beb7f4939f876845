/*
 * A one-way converter that binds to the result of a parameterless method named by the
 * ConverterParameter, found by reflection on the value's runtime type.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using Newtonsoft.Json.Linq;

namespace EvraFen.Views.Panels.Tools.Converters
{
    public sealed class MethodToValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or a parameter that is not a string gives null.
            if (value == null) return null;

            var methodName = parameter as string;
            if (methodName == null) return null;

            // Type.EmptyTypes matches only the zero-argument overload; if there is none, the
            // result is null. For example, the parameter "ToString" yields value.ToString().
            var method = value.GetType().GetMethod(methodName, Type.EmptyTypes);
            return method?.Invoke(value, new object[0]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException(GetType().Name + " can only be used for one way conversion.");
        }
    }
}
