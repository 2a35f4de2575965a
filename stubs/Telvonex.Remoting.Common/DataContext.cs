// Stand-in for the outside Telvonex.Remoting.Common.DataContext: the serialization context the remoting
// pipeline hands to every DTO converter call. CA.Core only passes it on.
namespace Telvonex.Remoting.Common
{
    public class DataContext
    {
    }
}
