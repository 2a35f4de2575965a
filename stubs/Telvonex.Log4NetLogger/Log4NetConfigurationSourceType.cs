// Stand-in for the outside Telvonex.Log4NetLogger.Log4NetConfigurationSourceType: where a log4net
// configuration was read from.
namespace Telvonex.Log4NetLogger
{
    public enum Log4NetConfigurationSourceType
    {
        None,
        BuiltInResourceFile,
        BuiltInResourceTemplateFile,
        UrlCustomFileFromMasterSystem,
        AppExeDirectoryConfigFileFromMasterSystem,
    }
}
