/*
 * General-purpose parameterless delegates: synchronous or async, with or without a result, plus a
 * nullable-bool predicate.
 */
using System.Threading.Tasks;

namespace CA.Core.Common
{
    public delegate void DoAction();
    public delegate Task DoActionAsync();
    public delegate Task<T> DoActionAsync<T>();
    public delegate T DoAction<T>();
    public delegate bool? DoPredicate();
}
