// Stand-in for the outside Telvonex.Remoting.Plugins.IRemotingTelemetryHandler: the callback the remoting
// deserializer calls when a type named in a message cannot be found.
namespace Telvonex.Remoting.Plugins
{
    public interface IRemotingTelemetryHandler
    {
        void MissingTypeDuringDeserialization(string assembly, string type);

        void MissingTypeDuringRecastDeserialization(string assembly, string type);
    }
}
