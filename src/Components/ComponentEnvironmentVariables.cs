namespace CA.Core.Components;

/// <summary>
/// Names of the environment variables handed to component processes.
/// </summary>
public static class ComponentEnvironmentVariables
{
    /// <summary>
    /// The port number where the NATS broker is exposed
    /// </summary>
    [IncludeInTelemetry]
    public const string NatsBrokerPort = $"{Prefix}NATS_BROKER_PORT";

    /// <summary>
    /// The component persistence path where Backup should save its temporary backups.
    /// </summary>
    [IncludeInTelemetry]
    public const string BackupPath = $"{Prefix}BACKUP_PATH";

    /// <summary>
    /// The component persistence path where Backup should save final backup archives.
    /// </summary>
    [IncludeInTelemetry]
    public const string BackupArchivesPath = $"{Prefix}BACKUP_ARCHIVES_PATH";

    /// <summary>
    /// Deployment environment for ACS (e.g. s-one, t-one, p-one)
    /// </summary>
    [IncludeInTelemetry]
    public const string DeploymentEnvironment = $"{Prefix}DEPLOYMENT_ENVIRONMENT";

    /// <summary>
    /// The component persistence path, <code>%ProgramData%\...\Components\{ComponentId}\{Version}\</code>.
    /// Can be used by executables for file access, e.g. logs or configuration files.
    /// </summary>
    [IncludeInTelemetry]
    public const string ComponentInstallationPath = $"{Prefix}COMPONENT_INSTALLATION_PATH";

    /// <summary>
    /// Unversioned component's installation path, <code>%ProgramData%\...\Components\{ComponentId}</code>.
    /// </summary>
    [IncludeInTelemetry]
    public const string ComponentInstallationPathUnversioned = $"{Prefix}COMPONENT_INSTALLATION_PATH_UNVERSIONED";

    /// <summary>
    /// The component persistence path, <code>%ProgramData%\...\ComponentData\{ComponentId}</code>.
    /// Can be used by executables for file access, e.g. database.
    /// Unversioned.
    /// </summary>
    [IncludeInTelemetry]
    public const string ComponentDataPath = $"{Prefix}COMPONENT_DATA_PATH";

    /// <summary>
    /// JSON configuration for firewall, empty string = firewall rules not configured
    /// </summary>
    [IncludeInTelemetry]
    public const string FirewallConfiguration = $"{Prefix}FIREWALL_CONFIGURATION";

    /// <summary>
    /// Web server certificate with capabilities Client and Server Authentication where issuer is ACSCA. Filename is BEV.crt. In PEM format.
    /// NOTE: BEV is deprecated
    /// </summary>
    [IncludeInTelemetry]
    public const string WebServerCertificatePath = $"{Prefix}WEB_SERVER_CERTIFICATE_PATH";

    /// <summary>
    /// Client certificate with capabilities Client Authentication. Filename is Client.crt. In PEM format.
    /// </summary>
    [IncludeInTelemetry]
    public const string ClientCertificatePath = $"{Prefix}CLIENT_CERTIFICATE_PATH";

    /// <summary>
    /// Full chain client certificate with capabilities Client Authentication. Filename is ClientFullChain.crt. In PEM format.
    /// This certificate contains the full chain of certificates, including the intermediate and root certificates.
    /// </summary>
    [IncludeInTelemetry]
    public const string ClientFullChainCertificatePath = $"{Prefix}CLIENT_FULL_CHAIN_CERTIFICATE_PATH";

    /// <summary>
    /// Server certificate with capabilities Server Authentication. Filename is ServerIntermediate.crt. In PEM format.
    /// </summary>
    [IncludeInTelemetry]
    public const string ServerCertificatePath = $"{Prefix}SERVER_CERTIFICATE_PATH";

    /// <summary>
    /// Full chain server certificate with capabilities Server Authentication. Filename is ServerFullChain.crt. In PEM format.
    /// This certificate contains the full chain of certificates, including the intermediate and root certificates.
    /// </summary>
    [IncludeInTelemetry]
    public const string ServerFullChainCertificatePath = $"{Prefix}SERVER_FULL_CHAIN_CERTIFICATE_PATH";

    /// <summary>
    /// PEM private key for ClientCertificatePath.
    /// </summary>
    [IncludeInTelemetry]
    public const string ClientPrivateKeyPath = $"{Prefix}CLIENT_PRIVATE_KEY_PATH";

    /// <summary>
    /// PEM private key for ServerCertificatePath.
    /// </summary>
    [IncludeInTelemetry]
    public const string ServerPrivateKeyPath = $"{Prefix}SERVER_PRIVATE_KEY_PATH";

    /// <summary>
    /// Certificate Authority (CA) certificate with capability Certificate Signing. Filename is ACSCA.crt. In PEM format.
    /// NOTE: Certificate authority is a separate thing from the CA certificate (certificate signing request), we need to change these to ROOT
    /// </summary>
    [IncludeInTelemetry]
    public const string CertificateAuthorityPath = $"{Prefix}CERTIFICATE_AUTHORITY_PATH";

    /// <summary>
    /// Port number base which all of the port numbers are calculated from, unless explicitly defined otherwise. PortNumberBase from ServerAdminSettings.
    /// </summary>
    [IncludeInTelemetry]
    public const string PortNumberBase = $"{Prefix}PORT_NUMBER_BASE";

    /// <summary>
    /// Shared proxy port for all HTTPS traffic (new, legacy non-codebehind aka EndPoint pages and codebehind aka Remoting pages). PortNumberBase + 20.
    /// </summary>
    [IncludeInTelemetry]
    public const string ReverseProxyPort = $"{Prefix}REVERSE_PROXY";

    /// <summary>
    /// TELVONEX Camera Station Server or TELVONEX Camera Station Service Control or TELVONEX Camera Station Client (not all available in all use cases), e.g. "TELVONEX Camera Station"
    /// </summary>
    [IncludeInTelemetry]
    public const string ProductName = $"{Prefix}PRODUCT_NAME";

    /// <summary>
    /// e.g. "5.52.1.100"
    /// </summary>
    [IncludeInTelemetry]
    public const string ProductVersion = $"{Prefix}PRODUCT_VERSION";

    /// <summary>
    /// Installer path of the <code>TELVONEX Camera Station Client Setup.exe</code> inside the Server installation path.
    /// The Track version of ClientInstallerSetupPath is 5.x see the old design documentattion.
    /// </summary>
    [IncludeInTelemetry]
    public const string ClientInstallerSetupPath = $"{Prefix}CLIENT_INSTALLER_PATH";

    /// <summary>
    /// GRPC port for OpenTelemetry Collector
    /// </summary>
    [IncludeInTelemetry]
    public const string OpenTelemetryCollectorGrpcPort = $"{Prefix}OPEN_TELEMETRY_COLLECTOR_GRPC_PORT";

    /// <summary>
    /// HTTP port for OpenTelemetry Collector
    /// </summary>
    [IncludeInTelemetry]
    public const string OpenTelemetryCollectorHttpPort = $"{Prefix}OPEN_TELEMETRY_COLLECTOR_HTTP_PORT";

    /// <summary>
    /// Unlike most members, this has no IncludeInTelemetry attribute.
    /// </summary>
    public const string IsInternetAccessAllowed = $"{Prefix}IS_INTERNET_ACCESS_ALLOWED";

    /// <summary>
    /// Absolute path to the folder containing the certificate files for ACS.
    /// The files include:
    /// - The Root CA certificate
    /// - The certificate revocation list (CRL)
    /// - The server certificate
    /// - The server private key
    /// </summary>
    public const string ServerCertificateFolderPath = $"{Prefix}SERVER_CERTIFICATE_FOLDER_PATH";

    /// <summary>
    /// Indicates whether the process monitor can listen to async messages
    /// </summary>
    [IncludeInTelemetry]
    public const string AcsServiceApiAvailable = $"{Prefix}SERVICE_API_AVAILABLE";

    /// <summary>
    /// Entra configuration file path
    /// </summary>
    public const string EntraConfigPath = $"{Prefix}ENTRA_CONFIG_PATH";

    /// <summary>
    /// Changing this renames every variable above, and components reading the old names would no
    /// longer find them.
    /// </summary>
    private const string Prefix = "ACS_";
}
