/*
 * Attaches to a single service operation and, when dispatch is built, replaces its invoker with an
 * OperationInterceptorInvoker that wraps the previous one. Each call then runs the interceptor
 * action, which reaches the service method only by calling Proceed on the invocation.
 */
namespace CA.Core.Wcf
{
    using System;
    using System.Reflection;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    using CA.Core.DynamicProxy;
    using CA.Core.Wcf.Private;

    /// <summary>
    /// Allows WCF service calls to be intercepted.
    /// </summary>
    public class OperationInterceptorBehavior : IOperationBehavior
    {
        /// <summary>
        /// These three values are stored unchanged and handed to every invoker this behavior
        /// creates.
        /// </summary>
        private readonly Type targetType;
        private readonly MethodInfo method;
        private readonly Action<IInvocation> interceptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationInterceptorBehavior"/> class.
        /// </summary>
        /// <param name="targetType">Service implementation type</param>
        /// <param name="method">Service method being intercepted</param>
        /// <param name="interceptor">Interceptor action</param>
        public OperationInterceptorBehavior(Type targetType, MethodInfo method, Action<IInvocation> interceptor)
        {
            this.targetType = targetType;
            this.method = method;
            this.interceptor = interceptor;
        }

        /// <summary>
        /// Whatever invoker the operation had when this runs becomes the inner one, so it still
        /// handles the real call.
        /// </summary>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation) =>
            dispatchOperation.Invoker = new OperationInterceptorInvoker(dispatchOperation.Invoker, this.targetType, this.method, this.interceptor);

        public void Validate(OperationDescription operationDescription)
        {
        }

        /// <summary>
        /// Only the service side is changed; client operations are left as they are.
        /// </summary>
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }
    }
}
