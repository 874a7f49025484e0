/*
 * WPF value converter, also usable as a markup extension, that picks an icon for a data source by
 * its exact DataSourceName. Any other name, a null value or an object that is not IDSInfo gives
 * the generic camera icon.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using EvsaLix.UI;
using Fenreria.Interfaces.DataSource;
using EvsaLix.UI.Icons;

namespace Fenreria.UI.Client.Converters
{
  public class DataSourceToIconDescriptorConverter : MarkupExtension, IValueConverter
  {
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "non-suppressable")]
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var dataSource = value as IDSInfo;

      // The switch is case-sensitive; a null name from the null-conditional access falls to the
      // default branch.
      switch (dataSource?.DataSourceName)
      {
        case "SP300":
          return DataSourceIcons.Sp300;
        case "Pyrocam_III_HR":
          return DataSourceIcons.PyrocamIiihr;
        case "Pyrocam_IV":
          return DataSourceIcons.PyrocamIv;
        case "BeamMaker":
          return DataSourceIcons.BeamMaker;
        case "FileConsole":
          return FileIcons.File;
        default:
          return DataSourceIcons.Camera;
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "non-suppressable")]
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Conversion is one-way; bindings must not write back.
      throw new NotSupportedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
