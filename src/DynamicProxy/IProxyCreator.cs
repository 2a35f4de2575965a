/*
 * Contract for building proxy objects whose calls go to an interceptor, given either as an
 * IInterceptor or as an Action<IInvocation>. The overloads come in generic and Type-based forms,
 * with or without a target instance. The last two also accept extra interface types.
 */
using System;
namespace CA.Core.DynamicProxy{
    public interface IProxyCreator{
        //  Target is an Interface:
        TInterface Create<TInterface>(IInterceptor callInterceptor);
        Object Create(Type interfaceType, IInterceptor callInterceptor);
        TInterface Create<TInterface>(Action<IInvocation> callInterceptor);
        Object Create(Type interfaceType, Action<IInvocation> callInterceptor);
        //  Target is a Class (and an Interface)
        TInterface Create<TInterface>(TInterface targetInstance, IInterceptor callInterceptor) where TInterface : class;
        Object Create(Type interfaceType, Object targetInstance, IInterceptor callInterceptor);
        TInterface Create<TInterface>(TInterface targetInstance, Action<IInvocation> callInterceptor) where TInterface : class;
        Object Create(Type interfaceType, Object targetInstance, Action<IInvocation> callInterceptor);
        /// <summary>
        /// Only these two overloads take additionalInterfaceTypes, alongside interfaceType and a
        /// target instance.
        /// </summary>
        Object Create(Type interfaceType, Type[] additionalInterfaceTypes, Object targetInstance, Action<IInvocation> callInterceptor);
        Object Create(Type interfaceType, Type[] additionalInterfaceTypes, Object targetInstance, IInterceptor callInterceptor);
    }
}
