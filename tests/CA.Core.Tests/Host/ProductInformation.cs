namespace CA.Core.Tests.Host
{
    using CA.Core.ApplicationSettings;

    /// <summary>The host program's product identity, as a caller of the library hands it in.</summary>
    public class ProductInformation : IProductInformation
    {
        public string CompanyName => "Telvonex Communications";

        public string ProductName => "TELVONEX Camera Station";

        public string ProductUIName => "Camera Station";

        public string ProductUIFullName => "TELVONEX\u00a0Camera\u00a0Station";

        public string ProductLegacyFullName => "TELVONEX Camera Station";

        public string ProductVersion => "5.12";

        public string FileVersion => "5.12.3";

        public string Copyright => "(c) Telvonex Communications";

        public TelvonexProduct TelvonexProduct => TelvonexProduct.TelvonexCameraStation;

        public TelvonexProductType TelvonexProductType => TelvonexProductType.Client;
    }
}
