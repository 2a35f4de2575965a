// Stand-in for the outside Telvonex.Core.Generic: calls a generic method closed over a type known only
// at run time. Invoke takes the method as written for one type argument, GenericType(type) re-closes
// it over the given type and runs it with the arguments.
using System;

namespace Telvonex.Core
{
    public static class Generic
    {
        public static GenericInvocation<TResult> Invoke<T1, T2, TResult>(Func<T1, T2, TResult> method, T1 arg1, T2 arg2)
        {
            return new GenericInvocation<TResult>(method, new object[] { arg1, arg2 });
        }
    }
}
