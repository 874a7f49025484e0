/*
 * Shows a startup window titled with the application's display name, fills it with the splash
 * image, and colors its background from the color GetPixel returns at (10, 10) of that image. The
 * content grid is sized to the splash image's pixel dimensions. Callers push status text through
 * UpdateProgress, and any key press sets the event handed in at construction.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvsaLix.Application;
using Fenreria.Shared;

namespace Fenreria.BeamGage.UI
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        /// <summary>
        /// Held only to be set on key press; the event belongs to the caller, and a null event is
        /// allowed.
        /// </summary>
        private readonly ManualResetEvent _verboseEvent;

        public SplashScreen(IApplicationInfo applicationInfo, ManualResetEvent verboseEvent)
        {
            _verboseEvent = verboseEvent;
            InitializeComponent();
            Title = applicationInfo.DisplayName;
            // Only a non-null icon source triggers the image, icon, background and size setup;
            // otherwise the XAML defaults stay.
            if (applicationInfo.GraphicsInfo.IconSource != null)
            {
                BitmapImage iconImage = new BitmapImage(applicationInfo.GraphicsInfo.IconSource);
                BitmapImage splashImage = new BitmapImage(applicationInfo.GraphicsInfo.SplashSource);
                SplashScreenImage.Source = splashImage;
                Icon = iconImage;
                SplashContentGrid.Background = new SolidColorBrush { Color = FindBackgroundColorFromSplash(splashImage) };
                SplashContentGrid.Width = splashImage.PixelWidth;
                SplashContentGrid.Height = splashImage.PixelHeight;
            }
        }

        private Color FindBackgroundColorFromSplash(BitmapImage image)
        {
            WriteableBitmap writableBitmap = new WriteableBitmap(image);
            return writableBitmap.GetPixel(10, 10);
        }

        public void UpdateProgress(string message)
        {
            StatusText.Text = message;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The null-conditional call means a null event simply ignores key presses.
            _verboseEvent?.Set();
        }
    }
}
