/*
 * Multi-value converter that builds a contextual tooltip from two bound values, the first as
 * header and the second as description.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using EvsaLix.UI.Views;

namespace Fenreria.UI.Client.Converters
{
  public class DataSourceToToolTipConverter : MarkupExtension, IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Any other number of values yields no tooltip; a value that is not a string becomes a null
      // header or description.
      if (values.Length != 2)
        return null;

      var name = values[0] as string;
      var description = values[1] as string;

      // The Lazy wrappers only hand back values already read above, so nothing is re-evaluated
      // later.
      return new ContextualToolTip
      {
        Header = new Lazy<string>(() => name),
        Description = new Lazy<string>(() => description)
      };
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "non-suppressable")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "non-suppressable")]
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
