/*
 * Window whose Continue handler closes it; its Closed handler does nothing, so closing has no
 * further effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// Dialog that closes when the user continues
    /// </summary>
    public partial class BlockBeamDialog
    {
        public BlockBeamDialog()
        {
            InitializeComponent();
        }

        private void Continue(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {}
    }
}
