/*
 * Certificate pre-install outcomes, with explicit values that leave 3 and 4 unused.
 */
namespace CA.Core.Certificates;

public enum PreInstallCertificateStatus
{
    Ok = 0,
    InvalidFileFormat = 1,
    WrongPassword = 2,
    InvalidCA = 5,
    Canceled = 6,
    InvalidCS = 7
}
