// Stand-in for the maker's CVWebLibStandard library: the request parameter names this web server reads.
namespace CVWebLibStandard
{
    public static class EnumConst
    {
        public const string kCommcellId = "commcellId";
        public static class WebconsoleQSDKGlobalConst { public const string kValidityInMins = "validityInMins", kGetShortenedToken = "getShortenedToken"; }
        public static class WebconsoleGatewayPages { public const string kIsCvAccountsRequest = "isCvAccountsRequest", kFeatureType = "featureType"; }
        public static class WebconsoleCommonConst { public const string kReturnHTTPErrorCode = "returnHTTPErrorCode"; }
        public static class WebconsolePelvevelSSOConst { public const string kUser = "user", kGlobalIdp = "globalIdp"; }
        public static class WebconsoleWebServiceGlobalConst { public const string kwebconsoleURL = "webconsoleURL"; }
        public static class WebconsoleThirdPartyApps { public const string kAppType = "appType"; }
    }

    public static class WebconsoleCloudConnectorConst { public const string kProviderId = "providerId", kAppType = "appType"; }
}
