// Stand-in for the outside Telvonex.Core generic invocation that Generic.Invoke returns: GenericType
// runs the method closed over the given type arguments.
using System;

namespace Telvonex.Core
{
    public class GenericInvocation<TResult>
    {
        private readonly Delegate method;
        private readonly object[] arguments;

        public GenericInvocation(Delegate method, object[] arguments)
        {
            this.method = method;
            this.arguments = arguments;
        }

        public TResult GenericType(params Type[] typeArguments)
        {
            var closed = method.Method.GetGenericMethodDefinition().MakeGenericMethod(typeArguments);
            return (TResult)closed.Invoke(method.Target, arguments);
        }
    }
}
