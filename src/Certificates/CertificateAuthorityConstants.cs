/*
 * Fixes the root certificate's display and subject names, its reset variable, and its limits on
 * validity days.
 */
namespace CA.Core.Certificates;

public static class CertificateAuthorityConstants
{
    public const string DisplayName = "TELVONEX Camera Station root certificate";
    /// <summary>
    /// Concatenated at compile time into "CN=TELVONEX Camera Station root certificate".
    /// </summary>
    public const string SubjectName = "CN=" + DisplayName;
    public const string ResetEnvVar = "ACS_PRO_RESET_CA_ROOT";
    public const int MinimumValidDays = 1;
    /// <summary>
    /// 3 × 365 = 1095 days, the upper bound of the validity range.
    /// </summary>
    public const int MaximumValidDays = 3 * 365;
    public const int DefaultValidDays = 365;
}
