/*
 * Returns a partition name for display, or null so that nothing is shown.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Fenreria.UI.Client.Converters
{
  public class PartitionToDisplayNameConverter : MarkupExtension, IValueConverter
  {
    //no display name for Full frame
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var stringValue = value as string;
      // Null, non-string and empty values give null, as does exactly "Full Frame" by ordinal,
      // case-sensitive comparison; e.g. "full frame" is passed through.
      return (stringValue == null || string.IsNullOrEmpty(stringValue) || "Full Frame".Equals(stringValue)) ? null : value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
