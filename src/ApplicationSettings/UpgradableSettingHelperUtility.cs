namespace CA.Core.ApplicationSettings;

/// <summary>
/// Helper methods for settings that are upgraded between software versions.
/// </summary>
public static class UpgradableSettingHelperUtility
{
    /// <summary>
    /// Returns whether the software is being upgraded to a newer version.
    /// </summary>
    /// <param name="existingVersion">
    /// The version currently stored.
    /// </param>
    /// <param name="currentVersion">
    /// The version currently running.
    /// </param>
    /// <returns>
    /// True when upgrading to a newer version.
    /// </returns>
    public static bool IsUpgradingToNewerVersion(SoftwareVersion existingVersion, SoftwareVersion currentVersion)
    {
        // A plain lower-to-higher comparison is not enough, because a main build (major version 0)
        // compares lower than every release.
        return existingVersion < currentVersion || UpdatingFromOfficialReleaseToCurrentMain(existingVersion, currentVersion);
    }

    static bool UpdatingFromOfficialReleaseToCurrentMain(SoftwareVersion existingVersion, SoftwareVersion currentVersion)
    {
        // Moving from any release (major other than 0) to a major-0 build counts as an upgrade.
        return existingVersion.Version.Major != 0 && currentVersion.Version.Major == 0;
    }
}
