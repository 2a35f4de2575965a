using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace CA.Core.Wcf.Private
{
    /// <summary>
    /// Defines utility for wrapping up standard bindings, changing internal values.
    /// </summary>
    interface IWcfBindingUtility
    {
        /// <summary>
        /// Changes the max number of items in the serialized object graph of the given operations.
        /// </summary>
        void ChangeMaxItemsInObjectGraph(OperationDescriptionCollection operations, int maxItems);

        /// <summary>
        /// Changes the max clock skew on the <see cref="SymmetricSecurityBindingElement"/> and on its bootstrap security binding element.
        /// </summary>
        void ChangeMaxClockSkew(BindingElementCollection bindingCollection, TimeSpan maxClockSkew);
    }
}
