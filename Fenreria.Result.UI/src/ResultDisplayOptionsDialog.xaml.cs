using System.Windows;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// The display options dialog that the results window and the floating results open, which
    /// this commit lacks: the digits, font size and notation of the options it is given, applied
    /// to them when the user confirms. Cancelling leaves them as they were (false as the dialog's
    /// result, which the results window takes to put back its own snapshot).
    /// </summary>
    public partial class ResultDisplayOptionsDialog
    {
        private readonly IResultDisplayOptions _displayOptions;

        public ResultDisplayOptionsDialog(IResultDisplayOptions displayOptions)
        {
            InitializeComponent();
            _displayOptions = displayOptions;
            Title = Properties.Resources.DisplayOptions;
            _ok.Content = Properties.Resources.OK;
            _cancel.Content = Properties.Resources.Cancel;
            _digits.Value = displayOptions.Digits;
            _fontSize.Value = displayOptions.FontSize;
            _scientificNotation.IsChecked = displayOptions.ScientificNotation;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            _displayOptions.Digits = (int)_digits.Value;
            _displayOptions.FontSize = (int)_fontSize.Value;
            _displayOptions.ScientificNotation = _scientificNotation.IsChecked == true;
            DialogResult = true;
        }
    }
}
