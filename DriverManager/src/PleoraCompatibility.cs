/*
 * Reports, for a fixed set of camera products, whether each is installed and which driver
 * generation it needs, using values read from the local machine registry. GetProductInfoList
 * creates one ProductInfo per product and runs three steps on it in a fixed order. First it reads
 * the name and version, then it classifies the version against a per-product cutoff, then it picks
 * a message from that state and the current driver state. Each step reads only what the previous
 * step wrote, so reordering them would classify every product from unset values.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DriverManager
{
    public static class PleoraCompatibility
    {
        /// <summary>
        /// Cutoffs are inclusive: a BGP product at exactly 6.23.0 needs the old driver, while
        /// 6.23.1 needs the new one.
        /// </summary>
        private static readonly Version BGVersionCutoff = new Version("6.23.0");
        private static readonly Version BWVersionCutoff = new Version("4.1.1");
        private static readonly Version BSQVersionCutoff = new Version("3.0.0");
		private const string FENRERIA_REGISTRY_NODE = @"Software\Fenreria";
        private const string CONSOLE_SERVICE_REGISTRY_KEY = "ConsoleService";
        private const string APP_VERSION_REGISTRY_KEY = "Version";

        public static List<ProductInfo> GetProductInfoList(CameraSeries.DriverState driverState)
        {
            // Only BGP, M2 and BW are checked here, so the returned list always has exactly these
            // three entries in this order.
            var prodInfoList = new List<ProductInfo>()
            {
                new ProductInfo() { Prefix = ProductPrefix.BGP },
                new ProductInfo() { Prefix = ProductPrefix.M2 },
                new ProductInfo() { Prefix = ProductPrefix.BW },
            };

            foreach (var prodInfo in prodInfoList)
            {
                UpdateNameAndVersion(prodInfo);
                UpdateProductState(prodInfo);
                UpdateCompatibilityMessage(prodInfo, driverState);
            }

            return prodInfoList;
        }

        private static void UpdateNameAndVersion(ProductInfo prodInfo)
        {
            using (RegistryKey HKLM = Registry.LocalMachine)
            {
                // Every registry lookup below is null-propagated, so a missing Fenreria node,
                // ConsoleService key or value simply leaves Name and Version null instead of
                // throwing.
                using (RegistryKey fenreria = HKLM.OpenSubKey(FENRERIA_REGISTRY_NODE))
                {
                    // Get full name from ConsoleService key
                    string fullName = null;
                    using (RegistryKey consSvc = fenreria?.OpenSubKey(CONSOLE_SERVICE_REGISTRY_KEY))
                    {
                        // The ConsoleService values map a prefix name such as "BGP" to the
                        // product's full name, which is also the name of that product's own
                        // subkey.
                        fullName = consSvc?.GetValue(prodInfo.Prefix.ToString()) as string;
                    }

                    if (fullName == null)
                    {
                        return;
                    }

                    // Get version from key with full name
                    using (RegistryKey product = fenreria?.OpenSubKey(fullName))
                    {
                        var version = product?.GetValue(APP_VERSION_REGISTRY_KEY) as string;
                        if (version == null)
                        {
                            return;
                        }

                        // Name and Version are assigned together only after both are found, so a
                        // product never ends up half-populated.
                        prodInfo.Name = fullName;
                        // A version string that Version cannot parse throws here and aborts the
                        // whole list.
                        prodInfo.Version = new Version(version);
                    }
                }
            }
        }

        private static void UpdateProductState(ProductInfo prodInfo)
        {
            // A null Name or Version means the registry lookup stopped early.
            if (prodInfo.Name == null || prodInfo.Version == null)
            {
                prodInfo.ProductState = ProductState.Uninstalled;
                return;
            }

            switch (prodInfo.Prefix)
            {
                case ProductPrefix.BGP:
                    prodInfo.ProductState = prodInfo.Version <= BGVersionCutoff ? ProductState.RequiresOldDriver : ProductState.RequiresNewDriver;
                    break;
                case ProductPrefix.M2:
                    // M2 products are compared against the BSQ cutoff of 3.0.0.
                    prodInfo.ProductState = prodInfo.Version <= BSQVersionCutoff ? ProductState.RequiresOldDriver : ProductState.RequiresNewDriver;
                    break;
                case ProductPrefix.BW:
                    prodInfo.ProductState = prodInfo.Version <= BWVersionCutoff ? ProductState.RequiresOldDriver : ProductState.RequiresNewDriver;
                    break;
                // BGS and BM leave ProductState unchanged, which for a new ProductInfo is the enum
                // default, Uninstalled.
                case ProductPrefix.BGS:
                case ProductPrefix.BM:
                    break;
            }
        }

        private static void UpdateCompatibilityMessage(ProductInfo prodInfo, CameraSeries.DriverState driverState)
        {
            switch (prodInfo.ProductState)
            {
                case ProductState.Uninstalled:
                    prodInfo.CompatibilityMessage = CompatibilityMessage.NoMessage;
                    break;
                // The old-driver case asks for a product update whatever the driver state is.
                case ProductState.RequiresOldDriver:
                    prodInfo.CompatibilityMessage = CompatibilityMessage.UpdateProduct;
                    break;
                case ProductState.RequiresNewDriver:
                    // A product needing the new driver gets a message only when the camera driver
                    // is not reported as Installed.
                    prodInfo.CompatibilityMessage = driverState == CameraSeries.DriverState.Installed ? CompatibilityMessage.NoMessage : CompatibilityMessage.InstallDriver;
                    break;
            }
        }
    }

    public enum ProductPrefix
    {
        BGP,
        BGS,
        BM,
        M2,
        BW,
        BP
    }

    public enum ProductState
    {
        Uninstalled,
        RequiresNewDriver,
        RequiresOldDriver
    }

    public enum CompatibilityMessage
    {
        NoMessage,
        UpdateProduct,
        InstallDriver
    }

    public class ProductInfo
    {
        public ProductPrefix Prefix { get; set; }
        public string Name { get; set; }
        public Version Version { get; set; }
        public ProductState ProductState { get; set; }
        public CompatibilityMessage CompatibilityMessage { get; set; }
    }
}
