namespace CA.Core.Wcf.Private
{
    using System;
    using System.Reflection;
    using System.ServiceModel.Dispatcher;

    using CA.Core.DynamicProxy;

    /// <summary>
    /// An invocation of a WCF service method.
    /// </summary>
    internal class OperationInvocation : IInvocation
    {
        private readonly IOperationInvoker innerOperationInvoker;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationInvocation"/> class.
        /// Sets empty proxy instance and empty generic arguments since WCF operation involcation does not provide that information.
        /// </summary>
        /// <param name="innerOperationInvoker">inner (decorated) <see cref="IOperationInvoker"/></param>
        /// <param name="targetInstance">Concrete service instance</param>
        /// <param name="targetType">Service implementation type</param>
        /// <param name="method">Service method being intercepted</param>
        /// <param name="inputs">Method invocation input arguments </param>
        public OperationInvocation(IOperationInvoker innerOperationInvoker, object targetInstance, Type targetType, MethodInfo method, object[] inputs)
        {
            this.innerOperationInvoker = innerOperationInvoker;

            this.TargetType = targetType;
            this.TargetInstance = targetInstance;
            this.TargetMethod = method;
            // Reads the generic arguments of the given method, which are empty for a non-generic
            // one.
            this.GenericArguments = method.GetGenericArguments();
            this.Arguments = inputs;
            // WCF calls the service directly, so there is no proxy object to report.
            this.ProxyInstance = null;
        }

        /// <summary>
        /// Gets or sets method invocation output arguments
        /// </summary>
        public object[] Outputs { get; set; }

        /// <summary>
        /// Gets method invocation input arguments
        /// </summary>
        public object[] Arguments { get; private set; }

        /// <summary>
        /// Gets method generic arguments
        /// </summary>
        public Type[] GenericArguments { get; private set; }

        /// <summary>
        /// Gets concrete instance owning the method being intercepted
        /// </summary>
        public object TargetInstance { get; private set; }

        /// <summary>
        /// Gets intercepted method information
        /// </summary>
        public MethodInfo TargetMethod { get; private set; }

        /// <summary>
        /// Gets method proxy instance owning the method being intercepted
        /// Returns null when the method owner is service (not service proxy).
        /// </summary>
        public object ProxyInstance { get; private set; }

        /// <summary>
        /// Gets or sets method invocation return value
        /// </summary>
        public object ReturnValue { get; set; }

        /// <summary>
        /// Gets the <see cref="Type"/> of the targeted instance.
        /// </summary>
        public Type TargetType { get; private set; }

        /// <summary>
        /// Calls the inner (decorated) <see cref="IOperationInvoker"/> and stores the result
        /// </summary>
        public void Proceed()
        {
            object[] outputs;
            // Each call runs the service method again, so calling Proceed twice invokes it twice,
            // and the second result replaces the first.
            this.ReturnValue = this.innerOperationInvoker.Invoke(this.TargetInstance, this.Arguments, out outputs);
            this.Outputs = outputs;
        }
    }
}
