/*
 * Code-behind for a second WPF window defined in XAML, whose constructor only loads its markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.Source.Pyrocam.IV.UI
{
    /// <summary>
    /// Interaction logic for GainTableWriteInProgressDialog.xaml
    /// </summary>
    public partial class GainTableWriteInProgressDialog : Window
    {
        public GainTableWriteInProgressDialog()
        {
            // Loads the XAML layout; anything touching its elements must run after this call.
            InitializeComponent();
        }
    }
}
