using EvsaLix;
using EvsaLix.UI.UserInput;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RingCoreProfiler.UI.Shared.Converters
{
    /// <summary>
    /// A recent file as the request that opens it (not temporary, so it stays among the recent files), the parameter
    /// of the persistence view model's open command.
    /// </summary>
    public class FilePathToLoadRequestConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is FilePath filePath ? new FileLoadRequest(filePath, false) : null;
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
