/*
 * WPF binding converters that turn installer state into what the wizard shows. Booleans are
 * negated, combined with AND, or mapped to one of two fixed elements, and text presence becomes a
 * Visibility. A Windows Installer MessageIcon picks a brush from application resources and a glyph
 * string. Most converters work one way only: ConvertBack throws NotSupportedException except in
 * the two boolean converters that map to a single value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Deployment.WindowsInstaller;

namespace EmbeddedUI.Converters
{

    [ValueConversion(typeof(bool), typeof(bool))]
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToBoolean treats null as false, so a null source gives true; the strings
            // "True" and "False" parse, and other strings throw.
            return !System.Convert.ToBoolean(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negation is its own inverse, so writing back applies the same flip and keeps a
            // two-way binding consistent.
            return !System.Convert.ToBoolean(value);
        }
    }


    [ValueConversion(typeof(bool), typeof(System.Windows.FrameworkElement))]
    public class BooleanToContentConverter : IValueConverter
    {
        /// <summary>
        /// Both elements are fixed at construction, and Convert returns these same instances every
        /// time.
        /// </summary>
        FrameworkElement trueContent;
        FrameworkElement falseContent;

        public BooleanToContentConverter(FrameworkElement trueContent, FrameworkElement falseContent)
        {
            this.trueContent = trueContent;
            this.falseContent = falseContent;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToBoolean(value) ? trueContent : falseContent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {         
            // Matching is by reference: only the exact trueContent instance maps back to true, and
            // falseContent, null or any other object gives false.
            return (value as FrameworkElement) == trueContent;
        }
    }


    [ValueConversion(typeof(Microsoft.Deployment.WindowsInstaller.MessageIcon), typeof(SolidColorBrush))]
    public class ErrorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or not a MessageIcon.
            switch ((Microsoft.Deployment.WindowsInstaller.MessageIcon)value)
            {
                case Microsoft.Deployment.WindowsInstaller.MessageIcon.Question:
                    return (SolidColorBrush)Application.Current.Resources["QuestionBrush"];

                case Microsoft.Deployment.WindowsInstaller.MessageIcon.Warning:
                    return (SolidColorBrush)Application.Current.Resources["WarningBrush"];
            }

            // Every icon other than Question and Warning, such as Error or Information, falls
            // through to the error brush; a key missing from the application resources yields
            // null.
            return (SolidColorBrush)Application.Current.Resources["ErrorBrush"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }



    [ValueConversion(typeof(bool), typeof(bool))]
    public class MultiBooleanToBooleanConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is a logical AND over all bound values: the first false ends the loop, a null
            // element counts as false, and an empty array yields true.
            foreach (object b in value)
            {
                if (!System.Convert.ToBoolean(b))
                {
                    return false;
                }
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    [ValueConversion(typeof(string), typeof(System.Windows.Visibility))]
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToString turns null into an empty string, so null and "" collapse the
            // element while whitespace-only text stays visible.
            return string.IsNullOrEmpty( System.Convert.ToString(value) ) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    [ValueConversion(typeof(Microsoft.Deployment.WindowsInstaller.MessageIcon), typeof(string))]
    public class ErrorIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The Question/Warning/other split matches ErrorBrushConverter, so each glyph stays
            // paired with its colour.
            switch ((Microsoft.Deployment.WindowsInstaller.MessageIcon)value)
            {
                case Microsoft.Deployment.WindowsInstaller.MessageIcon.Question:
                    // These code points lie in the Unicode Private Use Area, so what is drawn
                    // depends on the font the binding target uses.
                    return char.ConvertFromUtf32(0xE002);

                case Microsoft.Deployment.WindowsInstaller.MessageIcon.Warning:
                    return char.ConvertFromUtf32(0xE003);
            }
            return char.ConvertFromUtf32(0xE004);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
