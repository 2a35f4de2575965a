namespace CA.Core.DynamicProxy.Private
{
    using System;
    using System.Reflection;

    using Telvonex.Core.Contracts;

    /// <content>
    /// Creates dynamic Castle proxy instances that extend interfaces and implement the provider model with a <see cref="IInterceptor"/>.
    /// </content>
    internal class ProxyCreator : IProxyCreator
    {
        /// <summary>
        /// One generator is shared by every proxy so generated proxy types are cached and reused
        /// instead of emitted again for each call.
        /// </summary>
        private static readonly Castle.DynamicProxy.ProxyGenerator ProxyGenerator = new Castle.DynamicProxy.ProxyGenerator();

        /// <summary>Creates (without a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor.</summary>
        /// <typeparam name="TInterface">Type to extend</typeparam>
        /// <param name="callInterceptor">Interceptor to delegate method invocations to</param>
        /// <returns>A new <see cref="DynamicProxy"/> instance</returns>
        public TInterface Create<TInterface>(IInterceptor callInterceptor)
        {
            return (TInterface) this.Create(typeof(TInterface), callInterceptor);
        }

        /// <summary>Creates (without a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor action.</summary>
        /// <typeparam name="TInterface">Type to extend</typeparam>
        /// <param name="callInterceptor">Interceptor action to delegate method invocations to</param>
        /// <returns>A new <see cref="DynamicProxy"/> instance</returns>
        public TInterface Create<TInterface>(Action<IInvocation> callInterceptor)
        {
            Parameter.RequiresNotNull(callInterceptor);

            var actionInterceptor = new ActionInterceptor(callInterceptor);
            return this.Create<TInterface>(actionInterceptor);
        }

        /// <summary>Creates (without a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor.</summary>
        /// <param name="interfaceType">Interface type to proxy</param>
        /// <param name="callInterceptor">Interceptor to delegate method invocations to</param>
        /// <returns>A new <see cref="ProxyCreator"/> instance</returns>
        public object Create(Type interfaceType, IInterceptor callInterceptor)
        {
            Parameter.RequiresNotNull(interfaceType);
            Parameter.RequiresNotNull(callInterceptor);

            // Our interceptor is wrapped so Castle calls reach it through our own IInvocation, not
            // Castle's type.
            var callInterceptorWrapper = new CastleInterceptor(callInterceptor);
            // Every proxy creation takes this lock, so creations run one at a time across the
            // process.
            lock (ProxyGenerator)
            {
                // A proxy without a target has nothing to proceed to, so the interceptor must set
                // ReturnValue for methods that return a value.
                return ProxyGenerator.CreateInterfaceProxyWithoutTarget(interfaceType, callInterceptorWrapper);
            }
        }

        /// <summary>Creates (without a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor action.</summary>
        /// <param name="interfaceType">Interface type to proxy</param>
        /// <param name="callInterceptor">Interceptor action to delegate method invocations to</param>
        /// <returns>A new <see cref="DynamicProxy"/> instance</returns>
        public object Create(Type interfaceType, Action<IInvocation> callInterceptor)
        {
            // The action is not null-checked here; a null action only fails when a proxied method
            // is first called.
            var actionInterceptor = new ActionInterceptor(callInterceptor);
            return this.Create(interfaceType, actionInterceptor);
        }

        /// <summary>Creates (with a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor.</summary>
        /// <typeparam name="TInterface">Type to extend</typeparam>
        /// <param name="targetInstance">Instance to extend</param>
        /// <param name="callInterceptor">Interceptor to delegate method invocations to</param>
        /// <returns>A new <see cref="ProxyCreator"/> instance</returns>
        public TInterface Create<TInterface>(TInterface targetInstance, IInterceptor callInterceptor)
            where TInterface : class
        {
            return (TInterface) this.Create(typeof(TInterface), targetInstance, callInterceptor);
        }

        /// <summary>Creates (with a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor action.</summary>
        /// <param name="interfaceType">Interface type to proxy</param>
        /// <param name="targetInstance">Instance to wrap</param>
        /// <param name="callInterceptor">Interceptor action to delegate method invocations to</param>
        /// <returns>A new <see cref="DynamicProxy"/> instance</returns>
        public object Create(Type interfaceType, object targetInstance, Action<IInvocation> callInterceptor)
        {
            Parameter.RequiresNotNull(callInterceptor);

            var actionInterceptor = new ActionInterceptor(callInterceptor);
            return this.Create(interfaceType, targetInstance, actionInterceptor);
        }

        /// <summary>Creates (with a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor action.</summary>
        /// <param name="interfaceType">Interface type to proxy</param>
        /// <param name="additionalInterfaceTypes">Additional interface types to proxy</param>
        /// <param name="targetInstance">Instance to wrap</param>
        /// <param name="callInterceptor">Interceptor action to delegate method invocations to</param>
        /// <returns>A new <see cref="DynamicProxy"/> instance</returns>
        public object Create(Type interfaceType, Type[] additionalInterfaceTypes, object targetInstance, Action<IInvocation> callInterceptor)
        {
            // As above, a null action is accepted here and fails only when a proxied method is
            // called.
            var actionInterceptor = new ActionInterceptor(callInterceptor);
            return this.Create(interfaceType, additionalInterfaceTypes, targetInstance, actionInterceptor);
        }

        /// <summary>Creates (with a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor action.</summary>
        /// <typeparam name="TInterface">Type to extend</typeparam>
        /// <param name="targetInstance">Instance to wrap</param>
        /// <param name="callInterceptor">Interceptor action to delegate method invocations to</param>
        /// <returns>A new <see cref="DynamicProxy"/> instance</returns>
        public TInterface Create<TInterface>(TInterface targetInstance, Action<IInvocation> callInterceptor)
            where TInterface : class
        {
            return (TInterface) this.Create(typeof(TInterface), targetInstance, callInterceptor);
        }

        /// <summary>Creates (with a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor.</summary>
        /// <param name="interfaceType">Interface type to proxy</param>
        /// <param name="targetInstance">Instance to wrap</param>
        /// <param name="callInterceptor">Interceptor to delegate method invocations to</param>
        /// <returns>A new <see cref="ProxyCreator"/> instance</returns>
        public object Create(Type interfaceType, object targetInstance, IInterceptor callInterceptor)
        {
            Parameter.RequiresNotNull(interfaceType);
            // The target is required here, unlike the target-less overloads.
            Parameter.RequiresNotNull(targetInstance);
            Parameter.RequiresNotNull(callInterceptor);

            var callInterceptorWrapper = new CastleInterceptor(callInterceptor);
            lock (ProxyGenerator)
            {
                // The interceptor runs first, and the target method runs only if the interceptor
                // calls Proceed.
                return ProxyGenerator.CreateInterfaceProxyWithTarget(interfaceType, targetInstance, new[] { callInterceptorWrapper });
            }
        }

        /// <summary>Creates (with a target instance) a new dynamic Castle proxy instance whose interface method invocations are delegated to an interceptor.</summary>
        /// <param name="interfaceType">Interface type to proxy</param>
        /// <param name="additionalInterfaceTypes">Additional interface types to proxy</param>
        /// <param name="targetInstance">Instance to wrap</param>
        /// <param name="callInterceptor">Interceptor to delegate method invocations to</param>
        /// <returns>A new <see cref="ProxyCreator"/> instance</returns>
        public object Create(Type interfaceType, Type[] additionalInterfaceTypes, object targetInstance, IInterceptor callInterceptor)
        {
            Parameter.RequiresNotNull(interfaceType);
            Parameter.RequiresNotNull(targetInstance);
            Parameter.RequiresNotNull(callInterceptor);

            var callInterceptorWrapper = new CastleInterceptor(callInterceptor);
            lock (ProxyGenerator)
            {
                // The extra interfaces are also implemented by the proxy, and calls on them reach
                // the same interceptor.
                return ProxyGenerator.CreateInterfaceProxyWithTarget(interfaceType, additionalInterfaceTypes, targetInstance, new[] { callInterceptorWrapper });
            }
        }

        /// <summary>
        /// This class wraps an <see cref="Action{IInvocation}"/> for an interceptor.
        /// </summary>
        private class ActionInterceptor : IInterceptor
        {
            private readonly Action<IInvocation> callInterceptorAction;

            public ActionInterceptor(Action<IInvocation> callInterceptorAction)
            {
                this.callInterceptorAction = callInterceptorAction;
            }

            public void Intercept(IInvocation invocation)
            {
                this.callInterceptorAction.Invoke(invocation);
            }
        }

        /// <summary>
        /// This class wraps our <see cref="IInterceptor"/> in a Castle <see cref="Castle.DynamicProxy.IInterceptor"/>.
        /// </summary>
        private class CastleInterceptor : Castle.DynamicProxy.IInterceptor
        {
            private readonly IInterceptor interceptor;

            public CastleInterceptor(IInterceptor interceptor)
            {
                this.interceptor = interceptor;
            }

            public void Intercept(Castle.DynamicProxy.IInvocation castleInvocation)
            {
                // A new wrapper is made per call, so nothing stored on it carries over to the next
                // call.
                var invocation = new Invocation(castleInvocation);
                this.interceptor.Intercept(invocation);
            }
        }

        /// <summary>
        /// This class wraps Castle interceptor's <see cref="Castle.DynamicProxy.IInvocation"/> interface object in our <see cref="IInvocation"/>.
        /// </summary>
        /// <remarks>The only difference between our and Castle's interface is the addition of the <see cref="Castle.DynamicProxy.IInvocation.Proceed">Proceed</see> method.</remarks>
        private class Invocation : IInvocation
        {
            private readonly Castle.DynamicProxy.IInvocation invocation;

            public Invocation(Castle.DynamicProxy.IInvocation invocation)
            {
                this.invocation = invocation;
            }

            public object[] Arguments
            {
                get => this.invocation.Arguments;
            }

            public Type[] GenericArguments
            {
                get => this.invocation.GenericArguments;
            }

            public object TargetInstance
            {
                // Maps to InvocationTarget, the object the call will actually run on.
                get => this.invocation.InvocationTarget;
            }

            public MethodInfo TargetMethod
            {
                // Maps to the target's method rather than the interface method being called.
                get => this.invocation.MethodInvocationTarget;
            }

            public object ProxyInstance
            {
                get => this.invocation.Proxy;
            }

            public object ReturnValue
            {
                get => this.invocation.ReturnValue;
                set => this.invocation.ReturnValue = value;
            }

            public Type TargetType
            {
                get => this.invocation.TargetType;
            }

            /// <summary>
            /// Running the next interceptor or the target is left to the interceptor; if it never
            /// calls this, the target is skipped.
            /// </summary>
            public void Proceed()
            {
                this.invocation.Proceed();
            }
        }
    }
}
