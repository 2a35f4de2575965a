/*
 * Declares internal creation of NvrInformation from a product name.
 */
namespace CA.Core.Nvr.Private
{
	internal interface INvrInformationFactory
	{
		NvrInformation CreateNvrInformation(string productName);
	}
}
