/*
 * Contract for a handler that receives the IInvocation of an intercepted call.
 */
namespace CA.Core.DynamicProxy{
    public interface IInterceptor{
        void Intercept(IInvocation invocation);
    }
}
