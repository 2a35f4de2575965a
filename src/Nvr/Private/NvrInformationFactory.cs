/*
 * Turns an encoded product name into an NvrInformation. The injected decoder decodes the name,
 * which is then split on single spaces and checked to have exactly two parts whose first part is a
 * known product type. The product type then sets the recording channel limit. Names that fail the
 * check still produce an NvrInformation, with limit 0 and the invalid flag set.
 */
using System.Linq;
using Telvonex.Core.Logging;

namespace CA.Core.Nvr.Private
{
    /// <summary>
    /// Creates <see cref="NvrInformation"/> instances.
    /// </summary>
    internal class NvrInformationFactory : INvrInformationFactory
    {
        /// <summary>
        /// Position of the product type among the space-separated parts; the second part only
        /// counts toward the length check and is not read.
        /// </summary>
        private const int IndexProductType = 0;

        private const int ProductTypeRed = 0;
        private const int ProductTypeGreen = 1;
        private const int ProductTypeBlue = 2;
        private const int ProductTypeMagenta = 3;
        /// <summary>
        /// The ProductType constants index into this array, so its order must stay in step with
        /// them.
        /// </summary>
        private static readonly string[] ProductTypes = { "RED", "GREEN", "BLUE", "MAGENTA" };

        private readonly INvrDecoder nvrEncoder;

        /// <summary>
        /// Initializes a new instance of the <see cref="NvrInformationFactory"/> class.
        /// </summary>
        /// <param name="nvrEncoder">The nvr encoder.</param>
        public NvrInformationFactory(INvrDecoder nvrEncoder)
        {
            this.nvrEncoder = nvrEncoder;
        }

        /// <summary>
        /// Creates the <see cref="NvrInformation"/>.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <returns>The <see cref="NvrInformation"/>.</returns>
        public NvrInformation CreateNvrInformation(string productName)
        {
            var decodedProductName = nvrEncoder.DecodeNvrString(productName);
            Log.Info("Decoded nrv product name {0}", decodedProductName);

            var nameParts = ParseNameParts(decodedProductName);
            return CreateNvrInformation(decodedProductName, nameParts);
        }

        private static NvrInformation CreateNvrInformation(string productName, string[] nameParts)
        {
            var recordingChannelLimit = 0;
            // Validation must come before indexing, because ParseNameParts returns an empty array
            // for a null or empty name and nameParts[0] would then throw.
            var isValid = VerifyNameParts(nameParts, productName);
            if (isValid)
            {
                var productTypeStr = nameParts[IndexProductType];
                recordingChannelLimit = GetLicenseCountFromProductName(productTypeStr);
            }

            return new NvrInformation(productName, recordingChannelLimit, isValid);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "green" gets no licenses while "GREEN" gives
        /// 32. MAGENTA is a valid type yet yields 0, like an unknown type but without the warning.
        /// </summary>
        private static int GetLicenseCountFromProductName(string productType)
        {
            var licenseCount = 0;
            if (productType == ProductTypes[ProductTypeRed])
            {
                licenseCount = 16;
            }
            else if (productType == ProductTypes[ProductTypeGreen])
            {
                licenseCount = 32;
            }
            else if (productType == ProductTypes[ProductTypeBlue])
            {
                licenseCount = 48;
            }
            else if (productType == ProductTypes[ProductTypeMagenta])
            {
                licenseCount = 0;
            }
            else
            {
                Log.Warn("Product Type not supported: {0}, 0 Licenses added", productType);
            }

            return licenseCount;
        }

        private static bool VerifyNameParts(string[] nameParts, string productName)
        {
            var nameIsValid = true;
            // For example, "BLUE X1" gives two parts and passes, but "BLUE" alone or "BLUE X1 Y"
            // fails here.
            if (nameParts.Length != 2)
            {
                Log.Info("Product name is invalid: Incorrect length: \"{0}\"", productName);
                nameIsValid = false;
            }

            if (nameIsValid && !ProductTypes.Contains(nameParts[IndexProductType]))
            {
                Log.Info("Product type is invalid: \"{0}\"", productName);
                nameIsValid = false;
            }
            
            return nameIsValid;
        }

        private static string[] ParseNameParts(string productName)
        {
            if (string.IsNullOrEmpty(productName))
            {
                return new string[0];
            }

            // Splitting on a single space keeps empty entries, so leading, trailing or doubled
            // spaces add parts and make the two-part check fail.
            var partStrings = productName.Split(' ');
            return partStrings;
        }
    }
}
