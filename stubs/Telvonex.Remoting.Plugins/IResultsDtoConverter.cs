// Stand-in for the outside Telvonex.Remoting.Plugins.IResultsDtoConverter: the remoting library's
// converter for WindowsClientApi.Common.IResults<T>, with the IDtoConverter members.
namespace Telvonex.Remoting.Plugins
{
    public interface IResultsDtoConverter : IDtoConverter
    {
    }
}
