using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using EvsaLix.Application;
using Fenreria.Interfaces.Setup;

namespace Fenreria.BeamGage.UI
{
    public partial class AppendOrOverwriteDataFileDialog
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppendOrOverwriteDataFileDialog"/> class.
        /// </summary>
        /// <param name="applicationInfo">The application info.</param>
        public AppendOrOverwriteDataFileDialog(IApplicationInfo applicationInfo)
        {
            InitializeComponent();

            // The system question icon is converted from its HICON so a WPF Image can show it.
            Icon = new BitmapImage(applicationInfo.GraphicsInfo.IconSource);
            _infoIcon.Source =
                Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Question.Handle, Int32Rect.Empty, null);

            _userMessage.TextAlignment = TextAlignment.Left;
            _userMessage.TextTrimming = TextTrimming.None;
            _userMessage.TextWrapping = TextWrapping.Wrap;

            // Default
            UserSelection = AppendOverwrite.Overwrite;
        }

        /// <summary>
        /// Gets the user's selection as an enum value.
        /// </summary>
        /// <value>The user selection.</value>
        public AppendOverwrite UserSelection { get; private set; }

        /// <summary>
        /// Handles the Click event of the append button.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void Append_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult needs the window to have been opened with ShowDialog.
            DialogResult = true;
            UserSelection = AppendOverwrite.Append;
            Close();
        }

        /// <summary>
        /// Handles the Click event of the overwrite button.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void Overwrite_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            UserSelection = AppendOverwrite.Overwrite;
            Close();
        }
    }
}
