using System.ServiceModel.Channels;

namespace CA.Core.Wcf.Private
{
    /// <summary>
    /// Defines a type that will define <see cref="Binding"/> between the client and the server.
    /// </summary>
    interface IBindingInitializer
    {
        /// <summary>
        /// Returns a new instance of <see cref="Binding"/>.
        /// </summary>
        Binding InitializeBinding(BindingOptions options);
    }
}
