using CA.Core.Components.Metadata.Model.ServiceApi;

namespace CA.Core.Components.Metadata.Private.Validation;

/// <summary>
/// Reports failure by throwing rather than by a return value.
/// </summary>
public interface IServiceApiConfigurationValidator
{
    /// <summary>
    /// Validates <paramref name="serviceApi"/> and throws an exception if validation fails.
    /// </summary>
    void Validate(ServiceApiConfiguration serviceApi);

}
