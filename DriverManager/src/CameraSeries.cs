/*
 * Serves as the abstract base for every driver series. It compares the driver version it expects
 * with the version found installed, creates its own tree view item, and forwards install, removal
 * and upgrade requests to App.Installation. When its tree item is selected, it rebuilds the action
 * buttons, the detail text and the product image on the window's dispatcher. The state chosen in
 * SetCameraDriverState controls both which buttons are visible and which status paragraph is
 * shown. The constructor casts Application.Current to App, and every action assumes
 * App.Installation has already been created.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DriverManager
{
    public abstract class CameraSeries
    {
        /// <summary>
        /// When this is false the tree item is still created but never added to the tree, so
        /// Selected stays false for that series.
        /// </summary>
        public virtual bool Display { get; } = true;
        /// <summary>
        /// Checked by both Upgrade and UpgradeAsync to decide whether removal runs before
        /// installation.
        /// </summary>
        public virtual bool RemoveBeforeUpgrade { get; } = true;
        public enum PlatformBitness
        {
            x64,
            x86,
            x86x64
        };
        public enum DriverState
        {
            /// <summary>
            /// The explicit numbers fix each state's integer value.
            /// </summary>
            Installed = 0,
            NotInstalled = 1,
            Upgrade = 2,
            Downgrade = 3
        };
        private readonly string _baseText;
        private readonly App _app;
        protected readonly MainWindow _window;
        TreeViewItem _treeViewItem;
        /// <summary>
        /// The constructor calls the virtual DisplayName, BaseText and Display, so overrides must
        /// return values set by field initializers or constants; anything assigned in a derived
        /// constructor body is not yet set.
        /// </summary>
        protected CameraSeries(MainWindow window, Version driverVersion)
        {
            IsSystemExclusive = false;
            Version = driverVersion;
            InstalledVersion = null;
            InstalledProductCode = new List<string>();
            InstalledComponents = new Dictionary<Version, string>();

            // The base text is captured once here, so a later change to BaseText does not reach
            // the detail pane.
            _baseText = BaseText;
            DetailText = new FlowDocument();

            InstalledDriverState = DriverState.NotInstalled;
            _window = window;
            // Throws InvalidCastException if the current Application is not an App.
            _app = (App)Application.Current;

            _treeViewItem = new TreeViewItem();
            _treeViewItem.Header = DisplayName;
            _treeViewItem.Selected += _treeViewItem_Selected;
            if (Display)
            {
                // Items are appended in construction order, which App sets through the order of
                // its series list.
                _window.productTreeView.Items.Add(_treeViewItem);
            }
        }
        private void _treeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            Select();
        }
        public virtual bool RestartConsoleService
        {
            get;
        } = false;
        public bool Selected
        {
            get
            {
                return _treeViewItem.IsSelected;
            }
        }
        protected abstract Uri GetImageUri();
        public Version InstalledVersion
        {
            get;
            set;
        }
        public Version Version
        {
            get;
            set;
        }
        public IList<string> InstalledProductCode
        {
            get;
            private set;
        }
        public Dictionary<Version, string> InstalledComponents
        {
            get;
            private set;
        }
        public abstract string RelativePath
        {
            get;
        }
        public abstract string InstallationEntry
        {
            get;
        }
        public abstract string DisplayName
        {
            get;
        }
        public abstract string BaseText
        {
            get;
        }
        public FlowDocument DetailText
        {
            get;
            set;
        }
        /// <summary>
        /// Each read builds a new BitmapImage from the URI supplied by the subclass.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                return new BitmapImage(GetImageUri());
            }
        }
        public virtual DriverState InstalledDriverState
        {
            get;
            private set;
        }
        /// <summary>
        /// When true, ConfigureActionButtons disables the install, uninstall and upgrade buttons
        /// whatever the installed state.
        /// </summary>
        public virtual bool IsSystemExclusive
        {
            get;
        }
        public abstract PlatformBitness SupportedPlatformBitness
        {
            get;
        }
        /// <summary>
        /// Worked example with Version 2.1: an installed 2.0 gives Upgrade, 2.1 gives Installed,
        /// 3.0 gives Downgrade, and null clears the product codes and components and gives
        /// NotInstalled. Product codes pile up across calls with a non-null version, because the
        /// list is cleared only in the null case.
        /// </summary>
        public void SetCameraDriverState(Version installedVersion, string productCode)
        {
            InstalledVersion = installedVersion;
            if (installedVersion == null)
            {
                InstalledProductCode.Clear();
                InstalledComponents.Clear();
                InstalledDriverState = DriverState.NotInstalled;
                return;
            }
            InstalledProductCode.Add(productCode);
            if (installedVersion == Version)
            {
                InstalledDriverState = DriverState.Installed;
                return;
            }
            if (installedVersion < Version)
            {
                InstalledDriverState = DriverState.Upgrade;
                return;
            }
            if (installedVersion > Version)
            {
                InstalledDriverState = DriverState.Downgrade;
                return;
            }
        }
        /// <summary>
        /// The task carries the installation result, but callers holding the plain Task type cannot
        /// read it without a cast.
        /// </summary>
        public virtual Task InstallAsync()
        {
            return Task.Run(() =>
            {
                return _app.Installation.ExecuteSelectedInstallation(this, false);
            });
        }
        public virtual InstallationResult Install()
        {
            return _app.Installation.ExecuteSelectedInstallation(this, false);
        }
        public virtual Task RemoveAsync()
        {
            // Removal here passes false as the second argument, whereas the upgrade paths pass
            // true.
            return Task.Run(() => _app.Installation.ExecuteSelectedRemoval(this, false, false));
        }
        public virtual Task UpgradeAsync()
        {
            return Task.Run(() =>
            {
                if (RemoveBeforeUpgrade)
                {
                    _app.Installation.ExecuteSelectedRemoval(this, true, false);
                }
                _app.Installation.ExecuteSelectedInstallation(this, false);
            });
        }

        /// <summary>
        /// The result of the removal is ignored, so the returned RebootRequired reflects only the
        /// installation that follows it.
        /// </summary>
        public virtual InstallationResult Upgrade()
        {
            if (RemoveBeforeUpgrade)
            {
                _app.Installation.ExecuteSelectedRemoval(this, true, false);
            }
            return _app.Installation.ExecuteSelectedInstallation(this, false);
        }
        /// <summary>
        /// Each step queues its own work on the dispatcher at Normal priority, so the three updates
        /// run on the UI thread in this order.
        /// </summary>
        public virtual void Select()
        {
            ConfigureActionButtons();
            BuildDetailsText();
            SetImage();
        }
        /// <summary>
        /// Worked example: with state Installed, an x64 series on 64-bit Windows, and no
        /// installation running, all three buttons are enabled and Install plus Uninstall are
        /// visible. Install stays visible in every state, because the switch below only reveals the
        /// other buttons or hides Uninstall.
        /// </summary>
        public virtual void ConfigureActionButtons()
        {
            _window.installBtn.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                bool enableBasictButtons = true;
                // Handle overall button enabling
                if (Version == null)
                {
                    enableBasictButtons = false;
                }
                // Disabling the buttons while an installation is active keeps a second action from
                // starting on top of it.
                if (enableBasictButtons && _app.Installation._isInstallationActive)
                {
                    enableBasictButtons = false;
                }
                // && binds tighter than ||, so this is true only for an x86 series on a 64-bit OS
                // or an x64 series on a 32-bit OS; x86x64 never disables the buttons.
                if (SupportedPlatformBitness == PlatformBitness.x86 && Environment.Is64BitOperatingSystem || SupportedPlatformBitness == PlatformBitness.x64 && !Environment.Is64BitOperatingSystem)
                {
                    enableBasictButtons = false;
                }
                if (IsSystemExclusive)
                {
                    enableBasictButtons = false;
                }
                _window.installBtn.IsEnabled = enableBasictButtons;
                _window.uninstallBtn.IsEnabled = enableBasictButtons;
                _window.upgradeBtn.IsEnabled = enableBasictButtons;
                _window.installBtn.Visibility = Visibility.Visible;
                _window.uninstallBtn.Visibility = Visibility.Hidden;
                _window.upgradeBtn.Visibility = Visibility.Hidden;
                // Overrides per state
                switch (InstalledDriverState) {
                    case DriverState.NotInstalled:
                        _window.installBtn.Visibility = Visibility.Visible;
                        break;
                    case DriverState.Installed:
                        _window.uninstallBtn.Visibility = Visibility.Visible;
                        break;
                    case DriverState.Upgrade:
                        _window.uninstallBtn.Visibility = Visibility.Visible;
                        _window.upgradeBtn.Visibility = Visibility.Visible;
                        break;
                    // For a downgrade only Install is visible, and it is disabled if any of the
                    // checks above failed.
                    case DriverState.Downgrade:
                        _window.uninstallBtn.Visibility = Visibility.Hidden;
                        break;
                    default:
                        break;
                }
            }), DispatcherPriority.Normal);
        }
        /// <summary>
        /// Rebuilds the document in this order: the base text, an optional bold Talnezo note for
        /// 64-bit systems, a status paragraph, and a platform warning. The finished document is
        /// then assigned to the details box.
        /// </summary>
        public virtual void BuildDetailsText()
        {
            _window.detailsTxtBox.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                // Clearing the blocks first keeps repeated selections from stacking paragraphs
                // onto the same shared document.
                DetailText.Blocks.Clear();
                DetailText.Blocks.Add(new Paragraph(new Run(_baseText)));

                // The PDF button follows whether the Talnezo item is selected, not this series.
                bool isDisplayed = _app._series.Find(x => x.GetType() == typeof(Talnezo)).Selected;

                _window.PDFBtn.Visibility = isDisplayed ? Visibility.Visible : Visibility.Hidden;

                // IsAssignableFrom also matches any subclass of Talnezo.
                if (typeof(Talnezo).IsAssignableFrom(GetType()) && Environment.Is64BitOperatingSystem)
                {
                    DetailText.Blocks.Add(new Paragraph(new Bold(new Run(Properties.Resources.Talnezo64BitText))));
                }
                Paragraph statusText = new Paragraph();

                // In the NotInstalled state no status paragraph is added.
                switch (InstalledDriverState)
                {
                    case DriverState.Installed:
                        statusText.Inlines.Add(new Run(Properties.Resources.CurrentlyInstalledText));
                        statusText.Inlines.Add(new Bold(new Run($" (v{InstalledVersion?.ToString()})")));
                        DetailText.Blocks.Add(statusText);
                        break;
                    case DriverState.Upgrade:
                        statusText.Inlines.Add(new Run(Properties.Resources.UpgradeText));
                        // The newlines inside the Run put the second message two lines below the
                        // installed version.
                        statusText.Inlines.Add(new Bold(new Run($" (v{InstalledVersion?.ToString()}) \n\n")));
                        statusText.Inlines.Add(new Run(Properties.Resources.UpgradeText2));
                        statusText.Inlines.Add(new Bold(new Run($" (v{Version?.ToString()})")));
                        DetailText.Blocks.Add(statusText);
                        break;
                    // Downgrade messages
                    case DriverState.Downgrade:
                        statusText.Inlines.Add(new Run(Properties.Resources.DowngradeText));
                        statusText.Inlines.Add(new Bold(new Run($" (v{InstalledVersion?.ToString()}) \n\n")));
                        statusText.Inlines.Add(new Run(Properties.Resources.DowngradeText2));
                        statusText.Inlines.Add(new Bold(new Run($" (v{Version?.ToString()})")));
                        DetailText.Blocks.Add(statusText);
                        break;
                    default:
                        break;
                }

                Paragraph platformText = new Paragraph();
                // An x86x64 series never gets a platform warning.
                switch (SupportedPlatformBitness)
                {
                    case PlatformBitness.x86:
                        if (Environment.Is64BitOperatingSystem)
                        {
                            platformText.Inlines.Add(new Bold(new Run(Properties.Resources.UnsupportedOn64BitText)));
                            DetailText.Blocks.Add(platformText);
                        }
                        break;
                    case PlatformBitness.x64:
                        if (!Environment.Is64BitOperatingSystem)
                        {
                            platformText.Inlines.Add(new Bold(new Run(Properties.Resources.UnsupportedOn32BitText)));
                            DetailText.Blocks.Add(platformText);
                        }
                        break;
                }
                _window.detailsTxtBox.Document = DetailText;

            }), DispatcherPriority.Normal);
        }
        /// <summary>
        /// The Image getter runs inside the dispatcher callback, so the bitmap is created on the UI
        /// thread.
        /// </summary>
        public void SetImage()
        {
            _window.cameraImage.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                _window.cameraImage.Source = Image;
            }), DispatcherPriority.Normal);
        }
    }
}
