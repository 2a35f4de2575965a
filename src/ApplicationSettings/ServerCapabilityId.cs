/*
 * Lists server capabilities; its single member has the value 0.
 */
namespace CA.Core.ApplicationSettings
{
	public enum ServerCapabilityId
	{
		SecureRemoteAccessV2
	}
}
