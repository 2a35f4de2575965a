namespace CA.Core.Tests.Host
{
    using CA.Core.ApplicationSettings;

    /// <summary>
    /// The host program's product identity, which it hands to CA.Core.
    /// </summary>
    public class ProductInformation : IProductInformation
    {
        public string CompanyName => "Example Company";

        public string ProductName => "Example Camera Station";

        public string ProductUIName => "Camera Station";

        public string ProductUIFullName => "Example\u00A0Camera\u00A0Station";

        public string ProductLegacyFullName => "Example Camera Station";

        public string ProductVersion => "1.0.0";

        public string Copyright => "Copyright Example Company";

        public TelvonexProduct TelvonexProduct => TelvonexProduct.TelvonexCameraStation;

        public TelvonexProductType TelvonexProductType => TelvonexProductType.Client;
    }
}
