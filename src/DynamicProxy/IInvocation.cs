/*
 * Describes one intercepted call: its arguments, its target, proxy and method details, and a
 * settable ReturnValue. Proceed continues the call.
 */
using System;
using System.Reflection;
namespace CA.Core.DynamicProxy{
    public interface IInvocation{
        Object[] Arguments { get; }
        Type[] GenericArguments { get; }
        Object TargetInstance { get; }
        MethodInfo TargetMethod { get; }
        Object ProxyInstance { get; }
        Object ReturnValue { get; set; }
        Type TargetType { get; }
        void Proceed();
    }
}
