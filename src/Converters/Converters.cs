using System.Globalization;

namespace MasterLink.Converters;

/// <summary>
/// ColorTrue for true, ColorFalse otherwise.
/// </summary>
public class BoolToColorConverter : IValueConverter
{
    public Color ColorTrue { get; set; }

    public Color ColorFalse { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? ColorTrue : ColorFalse;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// True when the enum value has the name given as the converter parameter.
/// </summary>
public class EnumEqualsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value != null && value.ToString() == parameter?.ToString();

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public class BoolInverseConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
}

/// <summary>
/// True for a text that is not blank.
/// </summary>
public class StringToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// The image at the path given, or ImageSource when there is none.
/// </summary>
public class NullToImageSourceConverter : IValueConverter
{
    public ImageSource ImageSource { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        string.IsNullOrWhiteSpace(value as string) ? ImageSource : ImageSource.FromFile((string)value);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// The text given, or ConvertedText when there is none.
/// </summary>
public class NullToTextConverter : IValueConverter
{
    public string ConvertedText { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        string.IsNullOrWhiteSpace(value?.ToString()) ? ConvertedText : value;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// TrueImage for true, FalseImage otherwise.
/// </summary>
public class BoolToImageSourceConverter : IValueConverter
{
    public ImageSource TrueImage { get; set; }

    public ImageSource FalseImage { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? TrueImage : FalseImage;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
