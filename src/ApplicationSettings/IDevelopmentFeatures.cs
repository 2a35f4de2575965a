/*
 * Exposes read-only switches that say whether each of five development features is turned on.
 */
namespace CA.Core.ApplicationSettings
{
	public interface IDevelopmentFeatures
	{
		bool NodeManagement { get; }
		bool ConfigurationWorkspace { get; }
		bool ConfigurationWorkspaceTabs { get; }
		bool ServerLists { get; }
		bool NewConnection { get; }
	}
}
