/*
 * Holds one compile-time retention constant shared by recording storage code.
 */
namespace CA.Core.ApplicationSettings;

public static class RecordingStorageSettings
{
    public const int RetentionTime = 90;
}
