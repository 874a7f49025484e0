/*
 * Groups several existing camera series into one entry that acts on all of them together.
 * Initialize must run first: it resolves each type in TargetTypes to the instance of exactly that
 * type in the supplied list, and every later member works through TargetCameraSeries. The
 * composite's state is derived only from targets that have a non-null Version. Install, upgrade
 * and remove walk the targets that match the wanted state and the running OS bitness, and the
 * details text and action buttons are rebuilt on the WPF dispatcher from the same per-target
 * states. Single-installer members such as RelativePath throw, since the composite has no
 * installer of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace DriverManager
{
    public abstract class CompositeCameraSeries : CameraSeries
    {
        /// <summary>
        /// Cached at construction from Application.Current; the async actions use its Installation
        /// object from worker threads, and BuildDetailsText reads its series list.
        /// </summary>
        private readonly App _app;
        /// <summary>
        /// Each type listed here must have an instance of exactly that runtime type in the list
        /// passed to Initialize, or Initialize throws; the order here sets the order of installs
        /// and of the details text.
        /// </summary>
        public abstract List<Type> TargetTypes { get; }
        /// <summary>
        /// Filled only by Initialize and empty until then, in which case the state reads
        /// NotInstalled and every action loop runs over nothing.
        /// </summary>
        public List<CameraSeries> TargetCameraSeries = new List<CameraSeries>();

        public CompositeCameraSeries(MainWindow window) : base(window, null)
        {
            _app = (App) Application.Current;
        }

        /// <summary>
        /// Matches by exact runtime type, so an instance of a subclass of a target type is not
        /// picked, and only the first match per type is taken. The list is never cleared here, so
        /// each call appends another set.
        /// </summary>
        public void Initialize(List<CameraSeries> allCameraSeries)
        {
            foreach (var targetType in TargetTypes)
            {
                var found = false;
                foreach (var cameraSeries in allCameraSeries)
                {
                    if (cameraSeries.GetType() == targetType)
                    {
                        TargetCameraSeries.Add(cameraSeries);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // Fails on the first missing type; targets found before it stay in
                    // TargetCameraSeries.
                    throw new InvalidOperationException($"Could not find CameraSeries for {targetType}");
                }
            }
        }

        /// <summary>
        /// The composite has no single installer, so these single-series members throw; code that
        /// may hold a composite must use the targets' own values instead, as the ValidBitness calls
        /// below do.
        /// </summary>
        public override string RelativePath =>
            throw new InvalidOperationException(
                "RelativePath is not applicable for a composite camera series.");

        public override string InstallationEntry =>
            throw new InvalidOperationException(
                "InstallationDirectory is not applicable for a composite camera series.");

        public override PlatformBitness SupportedPlatformBitness =>
            throw new InvalidOperationException(
                "SupportedPlatformBitness is not applicable for a composite camera series.");

        /// <summary>
        /// Combines the targets' bitness, with x86x64 counting toward both sides. Example: one x86
        /// target and one x64 target give count32 = 1 and count64 = 1, so x86x64; with no targets
        /// both counts are zero and the result is x64.
        /// </summary>
        private PlatformBitness GetCompositeBitness()
        {
            var count32 = 0;
            var count64 = 0;
            foreach (var cameraSeries in TargetCameraSeries)
            {
                switch (cameraSeries.SupportedPlatformBitness)
                {
                    case PlatformBitness.x86:
                        count32++;
                        break;
                    case PlatformBitness.x64:
                        count64++;
                        break;
                    case PlatformBitness.x86x64:
                        count32++;
                        count64++;
                        break;
                }
            }

            if (count32 == 0) return PlatformBitness.x64;
            return count64 == 0 ? PlatformBitness.x86 : PlatformBitness.x86x64;
        }

        /// <summary>
        /// Targets with a null Version are ignored, and the first matching rule wins: any
        /// NotInstalled beats Installed, which beats Upgrade, then Downgrade. Example: one
        /// Installed and one Upgrade target read as Installed; no counted targets read as
        /// NotInstalled.
        /// </summary>
        public override DriverState InstalledDriverState
        {
            get
            {
                var installedCount = 0;
                var notInstalledCount = 0;
                var upgradeCount = 0;
                var downgradeCount = 0;
                foreach (var cameraSeries in TargetCameraSeries)
                {
                    if (cameraSeries.Version == null) continue;
                    switch (cameraSeries.InstalledDriverState)
                    {
                        case DriverState.Installed:
                            installedCount++;
                            break;
                        case DriverState.NotInstalled:
                            notInstalledCount++;
                            break;
                        case DriverState.Upgrade:
                            upgradeCount++;
                            break;
                        case DriverState.Downgrade:
                            downgradeCount++;
                            break;
                    }
                }

                if (notInstalledCount > 0) return DriverState.NotInstalled;
                if (installedCount > 0) return DriverState.Installed;
                if (upgradeCount > 0) return DriverState.Upgrade;
                if (downgradeCount > 0) return DriverState.Downgrade;

                return DriverState.NotInstalled;
            }
        }

        /// <summary>
        /// x86 is accepted only on a 32-bit OS and x64 only on a 64-bit OS; x86x64 and any other
        /// value always pass. Example: x86 on a 64-bit OS gives (false || false) &amp;&amp; true,
        /// which is false.
        /// </summary>
        private bool ValidBitness(PlatformBitness bitness)
        {
            return ((bitness != PlatformBitness.x86 || !Environment.Is64BitOperatingSystem)
                    && (bitness != PlatformBitness.x64 || Environment.Is64BitOperatingSystem));
        }

        /// <summary>
        /// Installs synchronously and stops at the first failed target, returning that target's
        /// result; targets installed before it are not undone here.
        /// </summary>
        public override InstallationResult Install()
        {
            var rebootRequired = false;

            // The query is evaluated lazily, so each target's state is read only when the loop
            // reaches it, after earlier targets have installed.
            var subSeries = TargetCameraSeries
                .Select(s => s)
                .Where(s => s.Version != null
                            && s.InstalledDriverState == DriverState.NotInstalled
                            && ValidBitness(s.SupportedPlatformBitness));
            foreach (var cameraSeries in subSeries)
            {
                var result = cameraSeries.Install();
                if (result.Failed)
                {
                    return result;
                }

                rebootRequired |= result.RebootRequired;
            }

            // Any target that needed a reboot makes the combined result 3010; otherwise it is 0.
            return new InstallationResult(rebootRequired ? 3010 : 0);
        }

        /// <summary>
        /// Same filter as Install, applied inline. Pleora targets go ahead only if
        /// AllowInstallation agrees, and nothing from the installation call is checked, so the loop
        /// moves on either way. new CancellationToken() is the non-cancelable default token, so the
        /// run cannot be cancelled through it.
        /// </summary>
        public override Task InstallAsync()
        {
            return Task.Run(() =>
            {
                foreach (var cameraSeries in TargetCameraSeries)
                {
                    if (cameraSeries.Version == null ||
                        cameraSeries.InstalledDriverState != DriverState.NotInstalled ||
                        !ValidBitness(cameraSeries.SupportedPlatformBitness)) continue;
                    if (!(cameraSeries is Pleora pleora) || pleora.AllowInstallation())
                    {
                        _app.Installation.ExecuteSelectedInstallation(cameraSeries, true);
                        Select();
                    }
                }
            }, new CancellationToken());
        }

        /// <summary>
        /// Only targets in the Upgrade state on a matching OS bitness are handled, each behind the
        /// same Pleora gate as InstallAsync.
        /// </summary>
        public override Task UpgradeAsync()
        {
            return Task.Run(() =>
            {
                var upgradeSeries = TargetCameraSeries
                    .Select(s => s)
                    .Where(s => s.Version != null 
                                && s.InstalledDriverState == DriverState.Upgrade 
                                && ValidBitness(s.SupportedPlatformBitness));
                foreach (var cameraSeries in upgradeSeries)
                {
                    if (!(cameraSeries is Pleora pleora) || pleora.AllowInstallation())
                    {
                        // For series that require it, removal runs first and the new installation
                        // follows in the same pass.
                        if (cameraSeries.RemoveBeforeUpgrade)
                        {
                            _app.Installation.ExecuteSelectedRemoval(cameraSeries, true, true);
                        }

                        _app.Installation.ExecuteSelectedInstallation(cameraSeries, true);
                        Select();
                    }
                }
            }, new CancellationToken());
        }

        /// <summary>
        /// Removes every target whose state is anything but NotInstalled, so Installed, Upgrade and
        /// Downgrade targets all go; unlike install and upgrade there is no Pleora
        /// AllowInstallation check.
        /// </summary>
        public override Task RemoveAsync()
        {
            return Task.Run(() =>
            {
                var upgradeSeries = TargetCameraSeries
                    .Select(s => s)
                    .Where(s => s.Version != null 
                                && s.InstalledDriverState != DriverState.NotInstalled 
                                && ValidBitness(s.SupportedPlatformBitness));
                foreach (var cameraSeries in upgradeSeries)
                {
                    _app.Installation.ExecuteSelectedRemoval(cameraSeries, true, true);
                    Select();
                }
            }, new CancellationToken());
        }

        /// <summary>
        /// Rebuilds DetailText from scratch on the details box's dispatcher, because WPF elements
        /// may only be touched from their owning thread; BeginInvoke returns before the text is
        /// built.
        /// </summary>
        public override void BuildDetailsText()
        {
            _window.detailsTxtBox.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                DetailText.Blocks.Clear();
                DetailText.Blocks.Add(new Paragraph(new Run(BaseText)));

                string osVersion = Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor;

                foreach (var cameraSeries in TargetCameraSeries)
                {
                    Paragraph parInst = new Paragraph();
                    parInst.Inlines.Add(new Bold(new Run(cameraSeries.GetType().Name + " Driver")));
                    // The header shows the installed version for Installed targets and "not
                    // installed" only when a Version exists; Upgrade, Downgrade and versionless
                    // targets get just a line break here.
                    switch (cameraSeries.InstalledDriverState)
                    {
                        case DriverState.Installed:
                            parInst.Inlines.Add(new Bold(new Run($" (v{cameraSeries.InstalledVersion} installed)\n")));
                            break;
                        case DriverState.NotInstalled when cameraSeries.Version != null:
                            parInst.Inlines.Add(new Bold(new Run(" (not installed)\n")));
                            break;
                        default:
                            parInst.Inlines.Add(new Run("\n"));
                            break;
                    }

                    parInst.Inlines.Add(new Run(cameraSeries.BaseText));
                    DetailText.Blocks.Add(parInst);

                    // Evaluated once per target, but with the same result each time: the PDF
                    // button shows if the Talnezo series in the app's list is selected, or if this
                    // composite targets Talnezo and is itself selected.
                    var x64DriverInstalled = _app._series.Find(x => x.GetType() == typeof(Talnezo)).Selected;
                    var x64DriverSetup = TargetTypes.Contains(typeof(Talnezo)) && Selected;
                    _window.PDFBtn.Visibility = x64DriverInstalled || x64DriverSetup
                        ? Visibility.Visible
                        : Visibility.Hidden;

                    // Derived Talnezo types also match here, unlike the exact type check in
                    // Initialize.
                    if (typeof(Talnezo).IsAssignableFrom(cameraSeries.GetType()) && Environment.Is64BitOperatingSystem)
                    {
                        DetailText.Blocks.Add(new Paragraph(new Bold(new Run($"{Properties.Resources.Talnezo64BitText}"))));
                    }

                    Paragraph parInstVer = new Paragraph();
                    // Upgrade targets get an extra line naming the version that would be
                    // installed.
                    if (cameraSeries.InstalledDriverState == DriverState.Upgrade)
                    {
                        parInstVer.Inlines.Add(new Run(Properties.Resources.UpgradeText2));
                        parInstVer.Inlines.Add(new Bold(new Run(" (v" + cameraSeries.Version + ")")));
                        DetailText.Blocks.Add(parInstVer);
                    }

                    Paragraph par = new Paragraph();
                    // Warnings appear only for the combinations that ValidBitness rejects, so the
                    // text explains why the actions skip such a target.
                    switch (cameraSeries.SupportedPlatformBitness)
                    {
                        case PlatformBitness.x86x64:
                            break;
                        case PlatformBitness.x64:
                            if (!Environment.Is64BitOperatingSystem)
                            {
                                par.Inlines.Add(new Bold(new Run($"{Properties.Resources.UnsupportedOn32BitText}")));
                                DetailText.Blocks.Add(par);
                            }
                            break;
                        case PlatformBitness.x86:
                            if (Environment.Is64BitOperatingSystem)
                            {
                                par.Inlines.Add(new Bold(new Run($"{Properties.Resources.UnsupportedOn64BitText}")));
                                DetailText.Blocks.Add(par);
                            }
                            break;
                    }

                    // Pleora targets may add a compatibility paragraph; a null return adds
                    // nothing.
                    if (cameraSeries is Pleora pleora)
                    {
                        Paragraph compatibilityParagraph = pleora.GetCompatibilityBlock();
                        if (compatibilityParagraph != null)
                        {
                            DetailText.Blocks.Add(compatibilityParagraph);
                        }
                    }
                }

                // Assigned only after all blocks are added, inside the same dispatcher call.
                _window.detailsTxtBox.Document = DetailText;
            }));
        }

        /// <summary>
        /// Counts targets that have a Version and suit the OS bitness, whatever their installed
        /// state. Example: two x86-only targets on a 64-bit OS give 0, which disables the action
        /// buttons.
        /// </summary>
        public int ValidInstallerCount =>
            TargetCameraSeries
                .Select(s => s)
                .Where(s => s.Version != null && ValidBitness(s.SupportedPlatformBitness)).Count();

        // Enable / disable, and show / hide action buttons
        public override void ConfigureActionButtons()
        {
            // Runs on the install button's dispatcher. All three buttons share one enabled flag,
            // which is false while an installation is active or when no target is usable.
            _window.installBtn.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                var enabled = true;
                if (enabled && _app.Installation._isInstallationActive)
                {
                    enabled = false;
                }

                if (ValidInstallerCount == 0)
                {
                    enabled = false;
                }

                _window.installBtn.IsEnabled = enabled;
                _window.uninstallBtn.IsEnabled = enabled;
                _window.upgradeBtn.IsEnabled = enabled;

                // All three buttons are hidden first, then at most one is shown below.
                _window.installBtn.Visibility = Visibility.Hidden;
                _window.uninstallBtn.Visibility = Visibility.Hidden;
                _window.upgradeBtn.Visibility = Visibility.Hidden;
                
                // These counts filter on Version only, not on ValidBitness, and Downgrade targets
                // are not counted.
                int installedCount = 0;
                int notInstalledCount = 0;
                int upgradeCount = 0;
                foreach (var cameraSeries in TargetCameraSeries)
                {
                    if (cameraSeries.Version == null) continue;
                    switch (cameraSeries.InstalledDriverState)
                    {
                        case DriverState.Installed:
                            installedCount++;
                            break;
                        case DriverState.NotInstalled:
                            notInstalledCount++;
                            break;
                        case DriverState.Upgrade:
                            upgradeCount++;
                            break;
                    }
                }

                // Priority is NotInstalled, then Upgrade, then Installed, unlike
                // InstalledDriverState where Installed comes before Upgrade; if only Downgrade
                // targets remain, no button is shown.
                if (notInstalledCount > 0)
                {
                    _window.installBtn.Visibility = Visibility.Visible;
                }
                else if (upgradeCount > 0)
                {
                    _window.upgradeBtn.Visibility = Visibility.Visible;
                }
                else if (installedCount > 0)
                {
                    _window.uninstallBtn.Visibility = Visibility.Visible;
                }
            }));
        }
    }
}
