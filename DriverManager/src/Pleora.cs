/*
 * Models the Pleora-based camera driver package that the Pyrocam series classes inherit. It
 * supplies a fixed setup executable, folder, x64 platform and version to CameraSeries. Every
 * install and upgrade entry point first calls AllowInstallation. That method asks
 * PleoraCompatibility about installed products and, when any of them needs the old driver, shows a
 * dialog and stops if the user declines. BuildDetailsText appends a matching compatibility
 * paragraph to the details box. Both texts are built from GetCompatibilityMessages and
 * AddDownloadPageLink, and both call sites create the WPF objects through the window's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;
using DriverManager.Properties;
using Microsoft.Deployment.WindowsInstaller;

namespace DriverManager
{
    public abstract class Pleora : CameraSeries
    {
        private const string PLEORA_SETUP_EXE = "PleoraSetup.exe";
        private const string RELATIVE_PATH = "Pleora";
        private const PlatformBitness BITNESS = PlatformBitness.x64;
        private const string DISPLAYNAME = "Pleora";
        private static readonly Version VERSION = new Version("6.5.1.6797");
        private readonly string BASETEXT = Resources.PleoraGenericDetailText;

        public override bool RemoveBeforeUpgrade { get; } = true;
        public override bool RestartConsoleService { get; } = true;

        /// <summary>
        /// Subclasses pass only the window, so each Pleora series shares the version held in
        /// VERSION.
        /// </summary>
        protected Pleora(MainWindow window) : base(window, VERSION) { }
        public override string DisplayName
        {
            get { return DISPLAYNAME; }
        }
        public override string BaseText
        {
            get { return BASETEXT; }
        }

        public override PlatformBitness SupportedPlatformBitness
        {
            get { return PlatformBitness.x64; }
        }

        public override string InstallationEntry
        {
            get { return PLEORA_SETUP_EXE; }
        }
        
        public override string RelativePath
        {
            get { return RELATIVE_PATH; }
        }

        public override Task InstallAsync()
        {
            // A refusal returns an already completed task, so base.InstallAsync is never started
            // and nothing is thrown.
            if (!AllowInstallation())
            {
                return Task.CompletedTask;
            }
            return base.InstallAsync();
        }

        public override Task UpgradeAsync()
        {
            if (!AllowInstallation())
            {
                return Task.CompletedTask;
            }
            return base.UpgradeAsync();
        }

        public override InstallationResult Install()
        {
            if (!AllowInstallation())
            {
                // The synchronous paths report a refusal as an InstallState.Broken result instead
                // of running the base installer.
                return new InstallationResult(InstallState.Broken);
            }
            return base.Install();
        }

        public override InstallationResult Upgrade()
        {
            if (!AllowInstallation())
            {
                return new InstallationResult(InstallState.Broken);
            }
            return base.Upgrade();
        }

        public override void BuildDetailsText()
        {
            base.BuildDetailsText();
            // BeginInvoke queues the work on the details box's dispatcher and returns at once, so
            // the paragraph appears after this method has returned.
            _window.detailsTxtBox.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                var compatibilityParagraph = GetCompatibilityBlock();
                // Null means no installed product needs the old driver, so the details keep only
                // what the base added.
                if (compatibilityParagraph == null)
                {
                    return;
                }
                DetailText.Blocks.Add(compatibilityParagraph);
                // The Document is reassigned so the box shows DetailText with the new block
                // appended.
                _window.detailsTxtBox.Document = DetailText;
            }));
        }

        public Paragraph GetCompatibilityBlock()
        {
            // Only products in RequiresOldDriver decide whether a block is built, but the listed
            // messages come from every product whose CompatibilityMessage is not NoMessage.
            List<ProductInfo> productInfos = PleoraCompatibility.GetProductInfoList(InstalledDriverState);
            bool requiresAction =
                productInfos.Where(pi => pi.ProductState == ProductState.RequiresOldDriver).Any();
            if (!requiresAction)
            {
                return null;
            }

            List<string> compatibilityMessages = GetCompatibilityMessages(productInfos);

            Paragraph productCompatibilityBlock = null;
            productCompatibilityBlock =
                new Paragraph(new Bold(new Run(Resources.ProductCompatibility)));

            productCompatibilityBlock.Inlines.Add(new LineBreak());
            // Each message goes on its own line, and the download link follows the last one.
            foreach (string compatibilityMessage in compatibilityMessages)
            {
                productCompatibilityBlock.Inlines.Add(compatibilityMessage);
                productCompatibilityBlock.Inlines.Add(new LineBreak());
            }
            AddDownloadPageLink(productCompatibilityBlock);
            return productCompatibilityBlock;
        }

        public bool AllowInstallation()
        {
            // The product list is queried on every call, so the decision uses the state reported
            // at that moment.
            List<ProductInfo> productInfos = PleoraCompatibility.GetProductInfoList(InstalledDriverState);
            bool requiresAction =
                productInfos.Where(pi => pi.ProductState == ProductState.RequiresOldDriver).Any();
            if (!requiresAction)
            {
                return true;
            }

            bool allowInstallation = true;
            // Invoke blocks until the dialog closes, so allowInstallation already holds the user's
            // answer when it is returned below. It also creates the WPF elements on the install
            // button's dispatcher thread.
            _window.installBtn.Dispatcher.Invoke(new Action(() =>
            {
                List<string> compatibilityMessages = GetCompatibilityMessages(productInfos);

                Paragraph productCompatibilityBlock = null;
                // The names of all blocking products are joined with ", "; two blocking products A
                // and B give "A, B" in the header text, next to the version string.
                productCompatibilityBlock =
                    new Paragraph(new Run(string.Format(Resources.ProductCompatibilityIssuesBlock,
                        Version.ToString(), string.Join(", ", productInfos.Where(pi => pi.ProductState == ProductState.RequiresOldDriver).Select(pi => pi.Name)))));

                productCompatibilityBlock.Inlines.Add(new LineBreak());
                productCompatibilityBlock.Inlines.Add(new LineBreak());
                // Unlike the details block, the dialog puts a blank line after each message to
                // separate them visually.
                foreach (string compatibilityMessage in compatibilityMessages)
                {
                    productCompatibilityBlock.Inlines.Add(compatibilityMessage);
                    productCompatibilityBlock.Inlines.Add(new LineBreak());
                    productCompatibilityBlock.Inlines.Add(new LineBreak());
                }
                AddDownloadPageLink(productCompatibilityBlock);

                productCompatibilityBlock.Inlines.Add(new LineBreak());
                productCompatibilityBlock.Inlines
                    .Add(string.Format(Resources.InstallQuestion, Version.ToString()));

                // The bool returned by the message box is taken as the user's consent to continue
                // with the install.
                allowInstallation = CustomMessageBox.ShowMessageBox
                (Resources.ProductCompatibilityIssuesHeader, productCompatibilityBlock);
            }));
            return allowInstallation;
        }

        /// <summary>
        /// Appends the DownloadInstallers text, a hyperlink labelled ClickHere that points to
        /// SoftwareDownloadSite, and a closing period to the given paragraph.
        /// </summary>
        private void AddDownloadPageLink(Paragraph compatibilityParagraph)
        {
            var link = new Hyperlink(new Run(Resources.ClickHere));
            link.NavigateUri = new Uri(Resources.SoftwareDownloadSite);
            // A WPF Hyperlink outside a navigation host does not open its target by itself, so the
            // handler starts the URI through the shell, which opens the default browser.
            link.RequestNavigate += (sender, e) =>
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            };

            compatibilityParagraph.Inlines.Add(Resources.DownloadInstallers);
            compatibilityParagraph.Inlines.Add(link);
            compatibilityParagraph.Inlines.Add(Resources.Period);
        }
        public List<string> GetCompatibilityMessages(List<ProductInfo> productInfos)
        {
            List<string> productMessages = new List<string>();
            productInfos = productInfos
                .Where(pi => pi.CompatibilityMessage != CompatibilityMessage.NoMessage).ToList();
            if(productInfos.Count == 0)
            {
                return productMessages;
            }

            foreach (ProductInfo productInfo in productInfos)
            {
                productMessages.Add(string.Format("{0} v{1}.{2}.{3}: {4}",
                    productInfo.Name, productInfo.Version.Major, productInfo.Version.Minor
                    , productInfo.Version.Build, GetMessage(productInfo.CompatibilityMessage)));
            }
            return productMessages;
        }
        /// <summary>
        /// Both known message types insert Version.ToString() into their resource text. Any other
        /// value, including NoMessage, yields an empty string.
        /// </summary>
        private string GetMessage(CompatibilityMessage msgType)
        {
            string msg;
            switch (msgType)
            {
                case CompatibilityMessage.UpdateProduct:
                    msg = string.Format(Resources.UpdateProduct, Version.ToString());
                    break;
                case CompatibilityMessage.InstallDriver:
                    msg = string.Format(Resources.InstallDriver, Version.ToString());
                    break;
                default:
                    msg = "";
                    break;
            }
            return msg;
        }
    }
}
