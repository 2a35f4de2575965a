namespace CA.Core.Wcf.Private
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel.Dispatcher;

    using CA.Core.DynamicProxy;

    /// <summary>
    /// Decorates service invoker and allows WCF service calls to be intercepted.
    /// </summary>
    internal class OperationInterceptorInvoker : IOperationInvoker
    {
        private readonly IOperationInvoker innerOperationInvoker;
        private readonly Type targetType;
        private readonly MethodInfo method;
        private readonly Action<IInvocation> interceptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationInterceptorInvoker"/> class.
        /// </summary>
        /// <param name="innerOperationInvoker">inner (decorated) <see cref="IOperationInvoker"/></param>
        /// <param name="targetType">Service implementation type</param>
        /// <param name="method">Service method being intercepted</param>
        /// <param name="interceptor">Interceptor action</param>
        public OperationInterceptorInvoker(IOperationInvoker innerOperationInvoker, Type targetType, MethodInfo method, Action<IInvocation> interceptor)
        {
            this.innerOperationInvoker = innerOperationInvoker;
            this.targetType = targetType;
            this.method = method;
            this.interceptor = interceptor;
        }

        /// <summary>
        /// Gets a value indicating whether the invoke operation is synchronous.
        /// </summary>
        public bool IsSynchronous => this.innerOperationInvoker.IsSynchronous;

        /// <summary>Returns an object and a set of output objects from an instance and set of input objects.</summary>
        /// <returns>The invocation object.</returns>
        /// <param name="instance">The object to be invoked.</param>
        /// <param name="inputs">The inputs to the method.</param>
        /// <param name="outputs">The outputs from the method.</param>
        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            var invocation = new OperationInvocation(this.innerOperationInvoker, instance, this.targetType, this.method, inputs);
            try
            {
                // The service method runs only if the interceptor calls Proceed on the invocation.
                this.interceptor(invocation);
            }
            finally
            {
                // Runs even when the interceptor throws, because out parameters must be set before
                // leaving; without Proceed this is null.
                outputs = invocation.Outputs;
            }

            // If the interceptor did not call Proceed and set nothing, null is returned to WCF.
            return invocation.ReturnValue;
        }

        /// <summary>Returns an array of parameter objects.</summary>
        /// <returns>The array of parameter objects.</returns>
        public object[] AllocateInputs() => this.innerOperationInvoker.AllocateInputs();

        /// <summary>
        /// Begins an asynchronous invocation of an operation.
        /// </summary>
        /// <returns>
        /// An <see cref="IAsyncResult"/> used to complete the asynchronous invocation.
        /// </returns>
        /// <param name="instance">The object to be invoked.</param><param name="inputs">The inputs to the method.</param>
        /// <param name="callback">The asynchronous callback object.</param>
        /// <param name="state">
        /// Associates a user-defined state object with the <see cref="IAsyncResult"/>. This object is accessible within the callback function.
        /// </param>
        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) =>
            this.innerOperationInvoker.InvokeBegin(instance, inputs, callback, state);

        /// <summary>Returns the return value and output objects of an operation.</summary>
        /// <returns>The return value of the operation.</returns>
        /// <param name="instance">The target object invoked asynchronously.</param>
        /// <param name="outputs">The array of output objects.</param>
        /// <param name="result">The returned <see cref="IAsyncResult"/> that contains the results of the invocation.</param>
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) =>
            this.innerOperationInvoker.InvokeEnd(instance, out outputs, result);
    }
}
