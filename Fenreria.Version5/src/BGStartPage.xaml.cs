/*
 * Builds the start page from application info: the title, an optional logo prefix, an online link,
 * a 16-pixel icon and version text from StartPageBuilder. The hyperlink handler opens absolute
 * links in an external process.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using DevComponents.WpfDock;
using Fenreria.BeamGage.UI.Properties;
using Fenreria.Shared.UI;
using EvsaLix.Application;

#pragma warning disable 1591

namespace Fenreria.BeamGage.UI
{
    public partial class BGStartPage
    {
        #region Construction and Destruction

        public BGStartPage(IApplicationInfo applicationInfo)
        {
            InitializeComponent();
            _title.Text = applicationInfo.DisplayName;

            // Only the BeamGage and Demo types get the logo text in front of the existing text;
            // other types leave it unchanged.
            switch (applicationInfo.ApplicationType)
            {
                case ApplicationTypes.BeamGage:
                case ApplicationTypes.Demo:
                    _additionalText1.Text = Properties.Resources.beamGageLogo + "  " + _additionalText1.Text;
                    break;
            }

            var uri = applicationInfo.CompanyInfo.Url;
            // With no company URL, the online paragraph is removed instead of showing a link that
            // goes nowhere.
            if (uri == null)
            {
                _flowDocument.Blocks.Remove(onlineText);
            }
            else
            {
                _hyperlink.NavigateUri = applicationInfo.CompanyInfo.Url;
            }

            // If no 16-pixel icon is found, GetImageForIcon returns null and Image is left unset.
            Image = GetImageForIcon(IconExtractor.GetIconBySize(applicationInfo.GraphicsInfo.IconSource, 16));
            var startPageBuilder = new StartPageBuilder(applicationInfo);
            _versionParagraph.Inlines.Add(new Run(startPageBuilder.GetVersionInfo()));
        }

        #endregion Construction and Destruction

        #region Private Methods

        private Image GetImageForIcon(BitmapFrame icon)
        {
            return icon == null ? null : new Image { Source = icon, Stretch = System.Windows.Media.Stretch.None };
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            var uri = e.Uri;
            // Relative or missing URIs are ignored; only absolute ones are passed to
            // Process.Start.
            if (uri != null && uri.IsAbsoluteUri)
            {
                System.Diagnostics.Process.Start(uri.ToString());
            }
        }

        #endregion
    }
}
