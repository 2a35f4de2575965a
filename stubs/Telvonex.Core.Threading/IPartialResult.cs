// Stand-in for the outside Telvonex.Core.Threading.IPartialResult<T>: a sink for partial results that
// an operation reports while it runs.
namespace Telvonex.Core.Threading
{
    public interface IPartialResult<in T>
    {
        void Report(T partialResultData);
    }
}
