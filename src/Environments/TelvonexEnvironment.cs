/*
 * Builds product names and folder paths from product information fetched once, lazily, from
 * SettingsService. Shared data paths nest under the machine-wide common application data folder as
 * company, then product, then Core, then a folder per product type named from the type's
 * description. Versioned variants append a space and a version to that folder name. Per-user paths
 * sit under the current user's local settings folder and are created whenever they are read.
 */
namespace CA.Core.Environments
{
    using System;
    using System.Globalization;
    using System.IO;
    using ApplicationSettings;
    using Extensions.System;
    using IO;

    public static class TelvonexEnvironment
    {
        /// <summary>
        /// The settings lookup runs on first access of any dependent member and is reused
        /// afterwards; Lazy's default mode makes that first call thread-safe and caches an
        /// exception thrown by the lookup.
        /// </summary>
        private static readonly Lazy<IProductInformation> ProductInformation = new Lazy<IProductInformation>(SettingsService.Get<IProductInformation>);

        public static string CompanyName => ProductInformation.Value.CompanyName;

        public static string ProductName => ProductInformation.Value.ProductName;

        public static string ProductVersion => ProductInformation.Value.ProductVersion;

        public static string FileVersion => ProductInformation.Value.FileVersion;

        /// <summary>
        /// For example, product name "Foo" and version "1.2" give "Foo 1.2".
        /// </summary>
        public static string UserAgentName => $"{ProductName} {ProductVersion}";

        public static string CompanyDataFolderPath => Path.Combine(CommonApplicationDataPath, CompanyName);

        public static string ProductDataPath => Path.Combine(CompanyDataFolderPath, ProductName);

        public static string CoreProductDataPath => Path.Combine(ProductDataPath, "Core");

        /// <summary>
        /// Uses FileVersion rather than ProductVersion, giving for example
        /// ...\ProductName\Installer 1.2.3.4.
        /// </summary>
        public static string VersionedInstallationDataPath => Path.Combine(ProductDataPath, $"Installer {ProductInformation.Value.FileVersion}");

        /// <summary>
        /// Uses the product type held in the product information, with FileVersion as the version.
        /// </summary>
        public static string VersionedProductDataPath => GetVersionedDataPathForProduct(ProductInformation.Value.TelvonexProductType);

        public static string CommonApplicationDataPath => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public static string CurrentWinUserLocalSettingsFolderPath
        {
            get
            {
                string telvonexDataFolder = Path.Combine(PathUtilities.GetCurrentUserApplicationDataLocalSettings(), CompanyName);

                // e.g.: <CompanyName>\<ProductName> Client\<version-number>\...
                string productDataFolder = string.Format(CultureInfo.InvariantCulture, "{0} {1}", ProductName, "Client");

                string result = Path.Combine(telvonexDataFolder, productDataFolder);
                // Created on every read if absent, so callers can write into the returned path
                // directly.
                PathUtilities.CreateDirectoryIfMissing(new DirectoryInfo(result));

                return result;
            }
        }

        public static string CurrentWinUserLocalSettingsFolderPathWithVersionNumber
        {
            get
            {
                // e.g.: <CompanyName>\<ProductName> Client\<version-number>\...
                string result = Path.Combine(CurrentWinUserLocalSettingsFolderPath, FileVersion);
                // FileVersion becomes a subfolder here, unlike the shared versioned paths where it
                // is a name suffix; the parent was already created by the getter above.
                PathUtilities.CreateDirectoryIfMissing(new DirectoryInfo(result));

                return result;
            }
        }

        /// <summary>
        /// Use for getting versioned data folder for paths. Will be installed under %PROGRAMDATA%\CompanyName\ProductName\Core\ProductType Version
        /// </summary>
        /// <param name="telvonexProductType">The product type.</param>
        public static string GetVersionedDataPathForProduct(TelvonexProductType telvonexProductType)
        {
            // The version is always FileVersion; use CustomVersionedProductDataPath for another
            // version.
            return CustomVersionedProductDataPath(telvonexProductType, FileVersion);
        }

        /// <summary>
        /// Use for getting data folder paths that do not follow the pattern AC/CA/CoreProductData/Name). Will be installed under %PROGRAMDATA%\CompanyName\ProductName\Core\ProductType
        /// </summary>
        /// <param name="telvonexProductType">The product type.</param>
        public static string GetDataPathForProduct(TelvonexProductType telvonexProductType)
        {
            return CustomProductDataPath(telvonexProductType);
        }

        public static string CustomVersionedProductDataPath(string version)
        {
            // Uses the running product's own type with a caller-chosen version.
            return CustomVersionedProductDataPath(ProductInformation.Value.TelvonexProductType, version);
        }

        private static string CustomProductDataPath(TelvonexProductType productType)
        {
            string productDescription;
            string description = productType.GetDescription();
            // Falls back to the enum member name when GetDescription returns null or empty, so
            // every type still maps to a folder.
            if (string.IsNullOrEmpty(description))
            {
                productDescription = productType.ToString();
            }
            else
            {
                productDescription = description;
            }

            return Path.Combine(CoreProductDataPath, productDescription);
        }

        private static string CustomVersionedProductDataPath(TelvonexProductType productType, string version)
        {
            // The version is joined with a space, not a path separator: type Foo with version 1.2
            // gives ...\Core\Foo 1.2, a sibling of ...\Core\Foo.
            return $"{CustomProductDataPath(productType)} {version}";
        }
    }
}
