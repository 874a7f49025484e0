/*
 * Builds an identifier by appending "Toggle" to a data source's name, e.g. "SP300" becomes
 * "SP300Toggle". A null or non-IDSInfo value yields null, and conversion is one-way only.
 */
using Fenreria.Interfaces.DataSource;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Fenreria.UI.Client.Converters
{
  public class DataSourceToIdConverter : MarkupExtension, IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var dataSource = value as IDSInfo;
      return dataSource == null ? null : dataSource.DataSourceName + "Toggle";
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
