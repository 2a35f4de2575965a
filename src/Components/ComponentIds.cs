namespace CA.Core.Components;

public static class ComponentIds
{
    /// <summary>
    /// nameof gives "AcsServer", whose casing does not follow the lower-case "telvonex_" ids below.
    /// </summary>
    public const string AcsServer = nameof(AcsServer);
    /// <summary>
    /// These ids are matched as exact strings, so changing one breaks lookups.
    /// </summary>
    public const string Iam = "telvonex_iam";
    public const string ServiceApiPlatform = "telvonex_serviceapiplatf";
    public const string ApiGateway = "telvonex_apigateway";
    public const string VmsApi = "telvonex_vmsapi";
    public const string CloudService = "telvonex_cloudservice";
    public const string AudioManagerPro = "telvonex_aampro";
    public const string BodyWornLiveReceiver = "telvonex_bwliverecv";
    public const string AnalyticsCg = "telvonex_analyticscg";
    public const string BodyWorn = "telvonex_bodyworn";
}
