/*
 * Serves HTTP endpoints for third-party and SAML apps, multi-commcell linking and security, SSO
 * redirect lists, cloud connector OAuth apps and cloud service subscriptions. Each action reads
 * its inputs from the query through GetConvertParameter, from a header, or from a bound request
 * body. It then builds a fresh CVWebHandlerThirdPartyApps or CVWebHandlerMultiCommcell for that
 * one call and wraps whatever the handler returns in Ok. The controller keeps no fields of its
 * own. Per-request state, such as the user, locale, token and raw parameters, comes from
 * WebSessionInfo, so every action depends on the session having been set up before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using GALLANIX.WebServer.Filters;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Handlers.Authentication;
using GALLANIX.WebServer.Handlers.MultiCommcell;
using GALLANIX.WebServer.Services;
using CVWebLibStandard;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;

namespace GALLANIX.WebServer.Controllers
{
    public class ThirdPartyAppController : CVControllerBase
    {
        /// <summary>
        /// Queries the session again on every read instead of caching, so an action that uses this
        /// property more than once makes one GetLoggedInUserInfo call per use; it assumes the out
        /// user is non-null.
        /// </summary>
        private int LoggedInUserId
        {
            get
            {
                UserEntity user;
                WebSessionInfo.GetLoggedInUserInfo(out user);
                return user.userId;
            }
        }
        /// <summary>
        /// Locale of the current web session, passed to the cloud connector handler so that the
        /// listed application data can be localised.
        /// </summary>
        private int CurrentLocaleId
        {
            get
            {
                return WebSessionInfo.LocaleId;
            }
        }
        public ThirdPartyAppController(IServiceProvider provider) :
          base(provider)
        {
            int userId;
            Guid loggedInUserGuid;
            string accessToken;
            WebSessionInfo.GetLoggedInUserInfo(out loggedInUserGuid, out userId, out accessToken);
        }

        /// <summary>
        /// Returns whether commcell redirect is enabled, as read from the database by the handler;
        /// takes no input and needs no user.
        /// </summary>
        [HttpGet("CommcellRedirect/isEnabled")]
        public IActionResult GetIsCommcellRedirectEnabled()
        {
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.GetIsCommcellRedirectEnabledFromDB());
        }


		/// <summary>
		/// Reads the "client" query value through the overload without a default and passes it
		/// unchanged to the handler, which builds the SSO console URL from it.
		/// </summary>
		[HttpGet("CvaccountsUrl")]
		public IActionResult GetCvAccountsSsoUrl()
		{
			string reqQueryString = GetConvertParameter<String>("client", "GetCvAccountsSsoUrl");
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetCVAccountsSSOconsoleUrl(reqQueryString));

		}

        /// <summary>
        /// Rejects a null body or a body without commcellMetadata with a ParameterException before
        /// any handler is created; only then is the exchange done on behalf of the logged-in user.
        /// </summary>
        [HttpPost("multiCommcell/ExchangeCertificate")]
        public IActionResult ExchangeCertificate([FromBody] AppMsg.ExchangeCertificateReq req)
        {
            if (req?.commcellMetadata == null)
            {
                throw new ParameterException("Invalid input. Commcell Metadata is not present", "ExchangeCertificate", 75);
            }
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.exchangeCertificate(LoggedInUserId, req));
        }

        /// <summary>
        /// Links the given id for the logged-in user; unlike the unlink action below, the user id
        /// is passed with the request.
        /// </summary>
        [HttpPost("multiCommcell/LinkPelvevelId")]
        public IActionResult LinkPelvevelId([FromBody] AppMsg.LinkPelvevelIdReq req)
        {
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.LinkPelvevelId(req,LoggedInUserId));
        }
        /// <summary>
        /// Unlinks using only the request body; no user id is passed to the handler here.
        /// </summary>
        [HttpPost("multiCommcell/UnlinkPelvevelId")]
        public IActionResult UnlinkPelvevelId([FromBody] AppMsg.UnLinkPelvevelIdReq req)
        {
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.UnlinkPelvevelId(req));
        }



        /// <summary>
        /// Issues a SAML token for the session user and can swap it for a shortened form; the token
        /// type check must pass before the handler is called.
        /// </summary>
        [HttpGet("Commcell/SamlToken")]
        public IActionResult GenerateSamlTokenForLoggedInUser()
        {
            // Validity defaults to 5 minutes when the query does not supply it.
            int validityInMins = GetConvertParameter<int>(EnumConst.WebconsoleQSDKGlobalConst.kValidityInMins, 5, "GenerateSamlTokenForLoggedInUser");
            bool isCvAccountsRequest = GetConvertParameter<bool>(EnumConst.WebconsoleGatewayPages.kIsCvAccountsRequest, false, "GenerateSamlTokenForLoggedInUser");
            int featureType = 0;
            // A CVAccounts request always overrides any feature type given in the query; otherwise
            // the query value is used, defaulting to SAMLFeature.Unknown, and the enum is cast to
            // int for the handler.
            if (isCvAccountsRequest)
            {
                featureType = (int)SAMLFeature.CVAccounts;
            }
            else
            {
                featureType = (int)GetConvertParameter<SAMLFeature>(EnumConst.WebconsoleGatewayPages.kFeatureType, SAMLFeature.Unknown, "GenerateSamlTokenForLoggedInUser");
            }
			bool isShortenedTokenReq = GetConvertParameter<bool>(EnumConst.WebconsoleQSDKGlobalConst.kGetShortenedToken, false, "GenerateSamlTokenForLoggedInUser");
            // Splits the session token into its type and credential part; only the credential
            // string is sent to the handler, and only QSDK-type tokens are accepted.
            WebSessionInfoServiceImpl.TokenHelper.GetTokenParts(WebSessionInfo.Token, out var tokenType, out var credentialStr);
            if (!WebSessionInfoServiceImpl.TokenHelper.IsQSDKTokenType(tokenType))
            {
                throw new ParameterException("Invalid token type for saml token generation", "GenerateSamlTokenForLoggedInUser", 127);
            }
            // This flag is read from a request header rather than the query, and it is passed
            // through to the handler unchanged.
            bool returnHttpErrorCode = GetConvertHeaderValue<bool>(EnumConst.WebconsoleCommonConst.kReturnHTTPErrorCode, false, "GenerateSamlTokenForLoggedInUser");
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            CheckCredentialResp checkCredentialResp = cVWebHandlerThirdPartyApps.GenerateSamlTokenForLoggedInUser(validityInMins, featureType, credentialStr, returnHttpErrorCode);
            // Shortening applies only when requested and when the returned token starts with the
            // QSDK prefix, compared case-insensitively; a null response or null token becomes an
            // empty string, fails the test, and is returned as it came.
            if (isShortenedTokenReq)
            {
                if ((checkCredentialResp?.token ?? string.Empty).StartsWith(WebSessionInfoServiceImpl.TokenType.QSDK.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    CVWebHandlerCommServe cVWebHandlerCommServe = new CVWebHandlerCommServe();
                    string shortUrl = cVWebHandlerCommServe.getShortUrl(checkCredentialResp.token, UrlConvertionFlag.TokenConversion);
                    // The short value from getShortUrl is wrapped as "QSDK ShortToken <short>", so
                    // callers get a token string that still carries its type prefix.
                    shortUrl = $"{WebSessionInfoServiceImpl.TokenType.QSDK} ShortToken {shortUrl}";
                    Logger.Write(Severity.info, "short string generated for token", "GenerateSamlTokenForLoggedInUser", 144);
                    checkCredentialResp.token = shortUrl;
                }
            }
            return Ok(checkCredentialResp);
        }

        /// <summary>
        /// Returns the commcell type the handler reports for the multi-commcell setup; no input is
        /// read.
        /// </summary>
        [HttpGet("multicommcell/CommcellType")]
        public IActionResult GetCommcellTypeInMultiCommcell()
        {
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.GetCommcellTypeForMultiCommcellHandler());
        }
        /// <summary>
        /// The route starts with a slash, so it is absolute and skips any controller-level prefix;
        /// the GUID defaults to an empty string and the commcell id defaults to 0 when absent.
        /// </summary>
        [HttpGet("/RouterCommcell/SyncUserSpace")]
        public IActionResult SyncUserspaceOnMulticommcellCommcell()
        {
            String strCommcellGUID = GetConvertParameter("commcellGUID", string.Empty, "SyncUserspaceOnMulticommcellCommcell");
            int iCommcellId = GetConvertParameter(EnumConst.kCommcellId, 0, "SyncUserspaceOnMulticommcellCommcell");
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.SyncUserspaceOnMulticommcellCommcell(strCommcellGUID, iCommcellId));

        }
        /// <summary>
        /// Builds a flags value from the query and asks the handler for the redirect list of the
        /// named user.
        /// </summary>
        [HttpGet("CommcellRedirect/RedirectListforUser")]
        public IActionResult GetRedirectListforUser()
        {
            string userName = GetConvertParameter<string>(EnumConst.WebconsolePelvevelSSOConst.kUser, string.Empty, "GetRedirectListforUser");
            bool isGlobalIdpRequested = GetConvertParameter<bool>(EnumConst.WebconsolePelvevelSSOConst.kGlobalIdp, false, "GetRedirectListforUser");
            string webConsoleUrl = GetConvertParameter<string>(EnumConst.WebconsoleWebServiceGlobalConst.kwebconsoleURL, string.Empty, "GetRedirectListforUser");
			bool isSAMLDistinctAppTypeRequested = GetConvertParameter<bool>("getDistinctSAMLAppType", false, "GetRedirectListforUser");
			Logger.Write(Severity.info, $"Received params are username [{userName}], isGlobalIdpRequested [{isGlobalIdpRequested}], webconsoleURL [{webConsoleUrl}], getDistinctSAMLAppType [{isSAMLDistinctAppTypeRequested}]",
                "GetRedirectListforUser", 184);


            // Flags are OR-ed together: the global IdP request adds 4 and a non-empty webconsole
            // URL adds 16, so both give 20, only the URL gives 16, and only the IdP request gives
            // 4.
            var flags = 0;
            if (isGlobalIdpRequested)
            {
                flags |= 4;
            }
            if (!string.IsNullOrEmpty(webConsoleUrl))
            {
                flags |= 16;
            }
            // When neither input is present the value is 3 instead of 0, so the handler never
            // receives zero from this action.
            if (flags == 0)
            {
                flags = 3;
            }
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.GetRedirectListforUser(userName, flags, webConsoleUrl, isGlobalIdpRequested, isSAMLDistinctAppTypeRequested));
        }
        /// <summary>
        /// Lists service commcells for the logged-in user.
        /// </summary>
        [HttpGet("CommcellRedirect/Multicommcell")]
        public IActionResult GetServicecommcelllist()
        {
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.GetServiceCommcellList(LoggedInUserId));
        }
        /// <summary>
        /// Absolute route; the user name defaults to an empty string and is passed as is for the
        /// OpenID redirect lookup.
        /// </summary>
        [HttpGet("/Commcell/SSO/OpenId/Redirect")]
        public IActionResult GetOpenIdClientsForUser()
        {
            string userName = GetConvertParameter(EnumConst.WebconsolePelvevelSSOConst.kUser, "", "GetOpenIdClientsForUser");
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.GetRedirectListforOpenIdUser(userName));
        }




        /// <summary>
        /// Lists cloud connector applications, filtered by provider and app type only when at least
        /// one of them is present in the query.
        /// </summary>
        [HttpGet("CloudConnector/Application")]
        public IActionResult GetAllCloudConnectorApps()
        {
            StringValues providerIdString = StringValues.Empty;
            StringValues appTypeString = StringValues.Empty;
            // ContainsKey guards the lookups, so a missing key leaves the value at
            // StringValues.Empty and the no-filter branch below is chosen.
            if (WebSessionInfo.Parameters.ContainsKey(WebconsoleCloudConnectorConst.kProviderId))
                WebSessionInfo.Parameters.TryGetValue(WebconsoleCloudConnectorConst.kProviderId, out providerIdString);
            if (WebSessionInfo.Parameters.ContainsKey(WebconsoleCloudConnectorConst.kAppType))
                WebSessionInfo.Parameters.TryGetValue(WebconsoleCloudConnectorConst.kAppType, out appTypeString);
            var req = new AppMsg.CCGetApplicationInfoReq();
            req.propLevel = AppMsg.ListPropertyLevels.kListProperties;
            req.appIds = new List<String>();
            // Both values absent or empty means no filter: the request uses the None provider and
            // None app type.
            if (StringValues.IsNullOrEmpty(providerIdString) && StringValues.IsNullOrEmpty(appTypeString))
            {
                req.providerId = AppMsg.CCAccountType.eAccountTypeNone;
                req.appType = AppMsg.CloudApplicationType.kCloudAppTypeNone;
            }
            else
            {
                // If either value is present, both are converted with the overload that takes no
                // default, and the integers are mapped through the two helper methods below;
                // values those helpers do not know become None.
                int providerId = GetConvertParameter<int>(WebconsoleCloudConnectorConst.kProviderId, "GetAllCloudConnectorApps");
                int appType = GetConvertParameter<int>(WebconsoleCloudConnectorConst.kAppType, "GetAllCloudConnectorApps");
                req.providerId = getEnumValForProviderId(providerId);
                req.appType = getEnumValForAppType(appType);
            }
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.GetAllCloudConnectorApps(req, LoggedInUserId, CurrentLocaleId));
        }

        /// <summary>
        /// Requires a source webconsole URL in the body; a null or empty URL returns 400 before the
        /// handler runs.
        /// </summary>
        [HttpPost("CloudConnector/Application/Login")]
        public IActionResult GetAllCloudConnectorAppsForLogin([FromBody] AppMsg.CCGetApplicationInfoReq req)
        {
            // The app type is read from the body before the URL check, so this line needs a
            // non-null body.
            int appType = (int)req.appType;
            if(req.sourceWebconsoleUrl == null || !(req.sourceWebconsoleUrl.Length > 0))
            {
                Logger.Write(Severity.error, "No Source Webconsole URL found. Rejecting Request for Oauth Apps. ", "GetAllCloudConnectorAppsForLogin", 267);
                return BadRequest("Invalid Source Webconsole URL");
            }
            // Logs the URL from the body next to the session client IP, then the handler receives
            // only the URL and the app type cast to int.
            Logger.Write(Severity.error, "Source URL in XML : [" + req.sourceWebconsoleUrl + "] , WebSession ClientIP : [" + WebSessionInfo.ClientIP + "]", "GetAllCloudConnectorAppsForLogin", 271);
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.GetAllOAuthAppsForLogin(req.sourceWebconsoleUrl, appType));
        }
        /// <summary>
        /// Looks up a single control panel app by the id taken from the route, for the logged-in
        /// user and current locale.
        /// </summary>
        [HttpPost("CCloudConnector/Application/{appId}")]
        public IActionResult GetCloudConnectorApp(string appId)
        {
            Logger.Write(Severity.info, "GetCloudConnectorApp hit....", "GetCloudConnectorApp", 282);

            var req = new AppMsg.CCGetApplicationInfoReq();
            Logger.Write(Severity.info, "Forming Request", "GetCloudConnectorApp", 286);
            List<String> appIds = new List<string>();
            // A null route id is replaced with an empty string, so the list always holds exactly
            // one entry.
            appIds.Add((appId == null) ? "" : appId); 

            req.propLevel = AppMsg.ListPropertyLevels.kListProperties;
            req.providerId = AppMsg.CCAccountType.eAccountTypeNone;
            req.appType = AppMsg.CloudApplicationType.kCloudAppTypeControlPanel;
            req.appIds = appIds;
            Logger.Write(Severity.info, "Sending Request", "GetCloudConnectorApp", 294);
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            return Ok(cVWebHandlerThirdPartyApps.GetAllCloudConnectorApps(req, LoggedInUserId, CurrentLocaleId));

        }

        /// <summary>
        /// Returns one application whose secret has been fetched from the handler and re-encrypted
        /// for the web client.
        /// </summary>
        [HttpPost("CloudConnector/Application/Open")]
        public IActionResult GetCloudConnectorAppForPost([FromBody] AppMsg.CCGetApplicationInfoReq req)
        {
            Logger.Write(Severity.debug, "Get  Cloud Connector App via post", "GetCloudConnectorAppForPost", 305);

            // Only the first id is used; First throws InvalidOperationException on an empty list,
            // and a null body or null list throws before any handler call.
            string appId = req.appIds.First();
            AppMsg.GenericEntityResponse error = new AppMsg.GenericEntityResponse(); 
            CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
            // GetSecretForApp reports success through its return value; on false the action
            // returns 400 and no crypto work is done.
            if (cVWebHandlerThirdPartyApps.GetSecretForApp(appId, out string appSecret))
            {
                Logger.Write(Severity.info, 
                    "Decrypted app secret retrieved", 
                    "GetCloudConnectorAppForPost", 316);

                //Make OAuthAppObject 
                AppMsg.OAuthApplication retApp = new AppMsg.OAuthApplication();
                //Encrypt 
                CryptoHelper cryptoHelper = new CryptoHelper();
                // The crypto helper must be initialised before encrypting; if init fails the
                // secret is never encrypted or returned, and the action answers 400.
                if (cryptoHelper.init())
                {
                    // The encrypted bytes are Base64-encoded so they fit in a string field; the
                    // response carries error code 0 with an empty error string and a list holding
                    // just this app.
                    byte[] encryptedAppSecret = cryptoHelper.EncryptStringToBytes(appSecret); 
                    retApp.appSecretForWeb  = Convert.ToBase64String(encryptedAppSecret);
                    retApp.appId = appId;
                    error.errorCode = 0;
                    error.errorString = "";
                    AppMsg.CCGetApplicationInfoResp resp =  new AppMsg.CCGetApplicationInfoResp();
                    resp.error = error;
                    resp.oauthApplications = new List<AppMsg.OAuthApplication>();
                    resp.oauthApplications.Add(retApp);
                    return Ok(resp);
                }
                else
                {
                    Logger.Write(Severity.error, "Failed to initialize Crypto Helper", "GetCloudConnectorAppForPost", 342);
                    return BadRequest("Failure in Encryption");

                }
            }
            else
            {
                Logger.Write(Severity.error, "Failure to get Default Application Details", "GetCloudConnectorAppForPost", 348);
                return BadRequest("Failure in Fetching Default App");
            }

        }

        /// <summary>
        /// Maps single-bit provider ids to account types, for example 8 gives eMicrosoftOffice365
        /// and 128 gives eAccountTypeCC; anything else, including 0 or a combination such as 3,
        /// gives eAccountTypeNone.
        /// </summary>
        private AppMsg.CCAccountType getEnumValForProviderId(int providerId)
        {
            switch (providerId)
            {
                case 1:
                    return AppMsg.CCAccountType.eMicrosoftAzure;
                case 2:
                    return AppMsg.CCAccountType.eAmazonS3;
                case 4:
                    return AppMsg.CCAccountType.eAmazonS3Glacier;
                case 8:
                    return AppMsg.CCAccountType.eMicrosoftOffice365;
                case 16:
                    return AppMsg.CCAccountType._eRackspaceCloud;
                case 32:
                    return AppMsg.CCAccountType.eOpenStack;
                case 64:
                    return AppMsg.CCAccountType.eAmazonS3Aws;
                case 128:
                    return AppMsg.CCAccountType.eAccountTypeCC;
                default:
                    return AppMsg.CCAccountType.eAccountTypeNone;
            }
        }

        /// <summary>
        /// Only 1 maps to the control panel app type; every other value becomes None.
        /// </summary>
        private AppMsg.CloudApplicationType getEnumValForAppType(int appType)
        {
            if (appType == 1)
            {
                return AppMsg.CloudApplicationType.kCloudAppTypeControlPanel;
            }
            return AppMsg.CloudApplicationType.kCloudAppTypeNone;
        }

		/// <summary>
		/// The app type filter defaults to null when the query does not supply it, and it is passed
		/// on unchanged.
		/// </summary>
		[HttpGet("/ThirdParty/App")]
		public IActionResult GetAllThirdPartyAppsBasic()
		{
			String appTypeToFetch = GetConvertParameter<String>(EnumConst.WebconsoleThirdPartyApps.kAppType, null, "GetAllThirdPartyAppsBasic");
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetAllThirdPartyAppsBasic(appTypeToFetch));
		}
		/// <summary>
		/// Lists all third-party apps for the session user; the handler is given no user id here.
		/// </summary>
		[HttpGet("/ThirdParty/App/All")]
		public IActionResult GetAllThirdPartyAppForTheLoggedInUser()
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetAllThirdPartyAppForTheLoggedInUser());
		}
		/// <summary>
		/// Create, update and delete all call ProcessSetClientThirdPartyAppPropReq with the same
		/// body type; the handler is given no HTTP verb, so what the call does depends only on the
		/// request body.
		/// </summary>
		[HttpPost("/ThirdParty/App")]
		public IActionResult CreateThirdPartyApplication([FromBody] AppMsg.SetClientThirdPartyAppPropReq req)
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.ProcessSetClientThirdPartyAppPropReq(req));
		}

		[HttpPut("/ThirdParty/App")]
		public IActionResult UpdateThirdPartyApplication([FromBody] AppMsg.SetClientThirdPartyAppPropReq req)
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.ProcessSetClientThirdPartyAppPropReq(req));
		}

		[HttpDelete("/ThirdParty/App")]
		public IActionResult DeleteThirdPartyApplication([FromBody] AppMsg.SetClientThirdPartyAppPropReq req)
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.ProcessSetClientThirdPartyAppPropReq(req));
		}

		/// <summary>
		/// POST is used for a read here: the lookup criteria arrive in the body rather than in the
		/// query.
		/// </summary>
		[HttpPost("ThirdParty/SAML/App")]
		public IActionResult GetSAMLApplicationInfo([FromBody] AppMsg.GetClientThirdPartyAppPropReq req)
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetSAMLApplicationInfo(req));
		}

		/// <summary>
		/// Sets multi-commcell app security from the body on behalf of the logged-in user.
		/// </summary>
		[HttpPost("/ServiceCommcell/MultiCommcellApp/Security")]
		public IActionResult SetMultiCommcellAppSecurity([FromBody] AppMsg.SetClientThirdPartyAppPropReq req)
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.SetMultiCommcellAppSecurity(req, LoggedInUserId));
		}

		/// <summary>
		/// Subscribes the logged-in user to a cloud service described by the body.
		/// </summary>
		[HttpPost("/CloudService/Subscription/")]
		public IActionResult SubscribeToCloudService([FromBody] AppMsg.CloudServiceSubscriptionRequest request)
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.SubscribeToCloudService(request, LoggedInUserId));
		}

		/// <summary>
		/// Shares its request type with the next action but calls a different handler method,
		/// UnsubscribeToCloudService, on another absolute route.
		/// </summary>
		[HttpPost("/Commcell/CloudService/Unsubscribe/")]
		public IActionResult UnsubscribeToCloudService([FromBody] AppMsg.CloudServiceUnsubscriptionReq request)
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.UnsubscribeToCloudService(request, LoggedInUserId));
		}

		/// <summary>
		/// Calls ProcessCloudServiceUnsubscription with the same request type and user id as the
		/// action above.
		/// </summary>
		[HttpPost("/CloudService/Unsubscribe/")]
		public IActionResult ProcessCloudServiceUnsubscription([FromBody] AppMsg.CloudServiceUnsubscriptionReq request)
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.ProcessCloudServiceUnsubscription(request, LoggedInUserId));
		}

		/// <summary>
		/// Returns the setups the handler reports as completed for the logged-in user.
		/// </summary>
		[HttpGet("/CloudService/CompletedSetups")]
		public IActionResult GetCompletedSetupsInCloudService()
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetCompletedSetupsInCloudService(LoggedInUserId));
		}

		/// <summary>
		/// Lists the cloud services registered for the logged-in user.
		/// </summary>
		[HttpGet("CloudServices/Registered")]
		public IActionResult GetCloudServiceForUser()
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetCloudServicesForUser(LoggedInUserId));
		}

		/// <summary>
		/// Lists the commcells the handler associates with the logged-in user.
		/// </summary>
		[HttpGet("/MultiCommcellsForUser/")]
		public IActionResult GetMultiCommcellsForUser()
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetMultiCommcellsForUser(LoggedInUserId));
		}

		/// <summary>
		/// Returns commcell metadata, looked up with the logged-in user id.
		/// </summary>
		[HttpGet("Commcell/MetaData")]
		public IActionResult GetCommcellMetaData()
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetCommcellMetaData(LoggedInUserId));
		}

		/// <summary>
		/// The user name comes from the query through the overload without a default and decides
		/// the routing the handler returns; no session user id is used.
		/// </summary>
		[HttpGet("CloudService/Routing")]
		public IActionResult GetCloudServiceRouting()
		{
			string userName = GetConvertParameter<string>("username", "GetCloudServiceRouting");
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetCloudServiceRouting(userName));
		}

		/// <summary>
		/// Stores subscription details from the body together with the logged-in user id.
		/// </summary>
		[HttpPost("CloudService/Subscription/Details")]
		public IActionResult SetCloudServiceDetails([FromBody] AppMsg.SetCloudServiceDetailsReq request)
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.SetCloudServiceDetails(request, LoggedInUserId));
		}

		[HttpGet("ServiceCommCell")]
		public IActionResult GetServiceCommcell()
		{
			// Every query value has a default (0 for ids, an empty string for the host name), so
			// the request is always built; the user entity carries only the session user id.
			AppMsg.GetServiceCommcellPropertiesListRequest multiCommcellListRequest = new AppMsg.GetServiceCommcellPropertiesListRequest()
			{
				commcellId = GetConvertParameter<int>(EnumConst.kCommcellId, 0, "GetServiceCommcell"),
				webconsoleClient = new ClientEntity()
				{
					clientId = GetConvertParameter<int>("webconsoleClientId", 0, "GetServiceCommcell"),
					hostName = GetConvertParameter<string>("webconsoleHostname", string.Empty, "GetServiceCommcell")
				},
				userEntity = new UserEntity()
				{
					userId = LoggedInUserId
				}
			};
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.GetServiceCommcellPropertiesList(multiCommcellListRequest));
		}

		/// <summary>
		/// The multi-commcell handler takes no arguments for the landing page.
		/// </summary>
		[HttpGet("ServiceCommcell/LandingPage")]
		public IActionResult GetLandingPageForUser()
		{
			CVWebHandlerMultiCommcell cVWebHandlerMultiCommcell = new CVWebHandlerMultiCommcell();
			return Ok(cVWebHandlerMultiCommcell.GetLandingPageForUser());
		}

		/// <summary>
		/// Passes the literal 0 to the handler; nothing is read from the request.
		/// </summary>
		[HttpGet("Security/MultiCommcell")]
		public IActionResult GetServiceCommcellAssociations()
		{
			CVWebHandlerMultiCommcell cVWebHandlerMultiCommcell = new CVWebHandlerMultiCommcell();
			return Ok(cVWebHandlerMultiCommcell.GetServiceCommcellAssociations(0));
		}

		[HttpGet("ServiceCommcell/Properties")]
		public IActionResult GetServiceCommcellProperties()
		{
			// The commcell id defaults to 0 when absent from the query.
			int retreiveCommcellId = GetConvertParameter<int>(EnumConst.kCommcellId, 0, "GetServiceCommcellProperties");
			CVWebHandlerMultiCommcell cVWebHandlerMultiCommcell = new CVWebHandlerMultiCommcell();
			return Ok(cVWebHandlerMultiCommcell.GetServiceCommcellProperties(retreiveCommcellId));
		}

		/// <summary>
		/// Reads the value named "registration" and compares it case-insensitively with the word
		/// "registration"; any other value, including the empty default, gives false.
		/// </summary>
		[HttpGet("ServiceCommcell/UserSpace/{registration}")]
		public IActionResult GetUserspaceForMultiCommcellRegistration()
		{
			var purpose = GetConvertParameter<string>("registration", string.Empty, "GetUserspaceForMultiCommcellRegistration");
			bool isRegistration = false;
			if (purpose.Equals("registration", StringComparison.OrdinalIgnoreCase))
			{
				isRegistration = true;
			}
			CVWebHandlerMultiCommcell cVWebHandlerMultiCommcell = new CVWebHandlerMultiCommcell();
			return Ok(cVWebHandlerMultiCommcell.GetServiceCommcellUserSpace(isRegistration));
		}

		/// <summary>
		/// Same handler call as above with the registration flag fixed to false.
		/// </summary>
		[HttpGet("ServiceCommcell/UserSpace")]
		public IActionResult GetUserspaceForMultiCommcell()
		{
			CVWebHandlerMultiCommcell cVWebHandlerMultiCommcell = new CVWebHandlerMultiCommcell();
			return Ok(cVWebHandlerMultiCommcell.GetServiceCommcellUserSpace(false));
		}

		/// <summary>
		/// MCCTransformXml runs on this action before the body reaches the handler.
		/// </summary>
		[HttpPost("Security/MultiCommcell")]
		[MCCTransformXml]
		public IActionResult UpdateMultiCommcellSecurity([FromBody] AppMsg.SetSecurityAssociationsThreeWayAssociationRequest req)
		{
			CVWebHandlerMultiCommcell cVWebHandlerMultiCommcell = new CVWebHandlerMultiCommcell();
			return Ok(cVWebHandlerMultiCommcell.UpdateMultiCommcellSecurity(req));
		}

		/// <summary>
		/// Updates service commcell properties from the body together with the logged-in user id.
		/// </summary>
		[HttpPost("ServiceCommcell/Properties")]
		public IActionResult UpdateServiceCommcellProperties([FromBody] AppMsg.UpdateServiceCommcellPropertiesReq req)
		{
			CVWebHandlerMultiCommcell cVWebHandlerMultiCommcell = new CVWebHandlerMultiCommcell();
			return Ok(cVWebHandlerMultiCommcell.UpdateServiceCommcellProperties(req, LoggedInUserId));
		}

		/// <summary>
		/// Returns the handler's isMSPLicensed result as is.
		/// </summary>
		[HttpGet("MSP/LicenseInfo")]
		public IActionResult MSPLicenseInfo()
		{
			CVWebHandlerThirdPartyApps cVWebHandlerThirdPartyApps = new CVWebHandlerThirdPartyApps();
			return Ok(cVWebHandlerThirdPartyApps.isMSPLicensed());
		}
	}
}
