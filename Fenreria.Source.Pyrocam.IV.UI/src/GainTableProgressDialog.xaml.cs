/*
 * Code-behind for a WPF window defined in XAML, whose constructor only builds that markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.Source.Pyrocam.IV.UI
{
    /// <summary>
    /// Interaction logic for GainTableProgressDialog.xaml
    /// </summary>
    public partial class GainTableProgressDialog : Window
    {
        public GainTableProgressDialog()
        {
            // Builds the XAML content; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
