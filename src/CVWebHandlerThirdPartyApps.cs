/*
 * Serves the third-party app, SAML, OAuth and cloud-service requests from the CommServe store.
 * Lookups go through small filters: EnabledApps and IsOfType for apps, OAuthApps for OAuth apps,
 * and Subscriptions for a user's cloud services. Apps pass through Basic, which drops their user
 * lists. Writes change the shared store in place, and tokens are minted as new sessions in it,
 * which the session service's GetUser resolves later.
 */
using AppMsg;
using CommServeStandIn;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public class CVWebHandlerThirdPartyApps : CVWebHandlerBase
    {
        private const string SAMLAppType = "SAML", OpenIdAppType = "OpenId";

        public bool GetIsCommcellRedirectEnabledFromDB() => CommServe.redirectEnabled;

        public string GetCVAccountsSSOconsoleUrl(string queryString) => $"{CommServe.cvAccountsUrl}?{queryString}";

        public int GetCommcellTypeForMultiCommcellHandler() => CommServe.commcellType;

        public CommcellMetadata GetCommcellMetaData(int userId) => CommServe.commcell;

        public bool isMSPLicensed() => CommServe.IsLicensed("MSP");

        public CommcellMetadata exchangeCertificate(int userId, ExchangeCertificateReq req)
        {
            // Replaces the stored entry for the commcell, found by GUID or else by id, with a
            // fresh entry that holds only the sent metadata, so its user list starts empty. When
            // no entry matches, the new one is simply added. The reply is this commcell's own
            // metadata.
            CommServe.commcells.Remove(FindCommcell(req.commcellMetadata.commcellGUID, req.commcellMetadata.commcellId));
            CommServe.commcells.Add(new ServiceCommcell { commcellMetadata = req.commcellMetadata });
            return CommServe.commcell;
        }

        public GenericEntityResponse LinkPelvevelId(LinkPelvevelIdReq req, int userId)
        {
            // Each id links to one user, so linking it again moves it to the new user.
            CommServe.linkedIds[req.pelvevelId] = userId;
            return new GenericEntityResponse();
        }

        public GenericEntityResponse UnlinkPelvevelId(UnLinkPelvevelIdReq req) =>
            CommServe.linkedIds.Remove(req.pelvevelId) ? new GenericEntityResponse() : Error($"Id [{req.pelvevelId}] is not linked");

        public ServiceCommcell SyncUserspaceOnMulticommcellCommcell(string commcellGUID, int commcellId) =>
            FindCommcell(commcellGUID, commcellId) ?? new ServiceCommcell { error = Error("Commcell not found") };

        /// <summary>
        /// An unknown userId gives a null user name, which matches only null entries in the
        /// commcells' user lists.
        /// </summary>
        public List<CommcellMetadata> GetServiceCommcellList(int userId) => CommcellsOf(UserName(userId)).ToList();

        public List<CommcellMetadata> GetMultiCommcellsForUser(int userId) => GetServiceCommcellList(userId);

        public List<CommcellMetadata> GetServiceCommcellPropertiesList(GetServiceCommcellPropertiesListRequest req) =>
            CommcellsOf(UserName(req.userEntity.userId)).Where(commcell => req.commcellId == 0 || commcell.commcellId == req.commcellId).ToList();

        public GenericEntityResponse SetMultiCommcellAppSecurity(SetClientThirdPartyAppPropReq req, int userId)
        {
            // Stops at the first unknown app, with the earlier apps' user lists already replaced.
            // Apps are matched by exact name.
            foreach (var app in req.apps)
            {
                var existing = FindApp(app.appName);
                if (existing == null)
                    return Error($"App [{app.appName}] not found");
                existing.userNames = app.userNames;
            }
            return new GenericEntityResponse();
        }

        /// <summary>
        /// Mints a fresh QSDK token for the owner of credential: a random key stored as a session
        /// of that user, valid for validityInMins from now. A negative validity makes a session
        /// that has already expired, which GetSessionUser then rejects.
        /// </summary>
        public CheckCredentialResp GenerateSamlTokenForLoggedInUser(int validityInMins, int featureType, string credential, bool returnHttpErrorCode)
        {
            var user = WebSessionInfo.GetUser(credential);
            if (user == null)
            {
                var error = Error("The credential has no session");
                // Throwing lets the middleware in Program answer 401 with the message. Otherwise
                // the error comes back in the response body.
                if (returnHttpErrorCode)
                    throw new UnauthorizedAccessException(error.errorString);
                return new CheckCredentialResp { errorCode = error.errorCode, errorString = error.errorString };
            }
            var newCredential = Guid.NewGuid().ToString("N");
            CommServe.sessions[newCredential] = new Session { userName = user.userName, expiry = DateTime.UtcNow.AddMinutes(validityInMins) };
            // The token is "QSDK " followed by the key, the form that TokenHelper.GetTokenParts
            // splits back into type and credential.
            return new CheckCredentialResp { token = $"{WebSessionInfoServiceImpl.TokenType.QSDK} {newCredential}" };
        }

        // flags: 1 the registered commcells holding the user, 2 the enabled SAML apps holding the user,
        // 4 every enabled SAML app, 16 the registered commcell at webConsoleUrl holding the user.
        public RedirectListResp GetRedirectListforUser(string userName, int flags, string webConsoleUrl, bool isGlobalIdpRequested, bool isSAMLDistinctAppTypeRequested)
        {
            var resp = new RedirectListResp();
            // The bits combine. For example, flags 3 gives the user's commcells plus the enabled
            // SAML apps that hold the user, and flags 6 gives every enabled SAML app.
            if ((flags & 1) != 0)
                resp.commcells.AddRange(CommcellsOf(userName));
            if ((flags & 16) != 0)
                resp.commcells.AddRange(CommcellsOf(userName).Where(commcell => string.Equals(commcell.commcellUrl, webConsoleUrl, StringComparison.OrdinalIgnoreCase)));
            // The mask 6 tests bits 2 and 4 together. With bit 4 set, the user name is passed as
            // null, which EnabledApps reads as no user filter.
            if ((flags & 6) != 0)
                resp.apps.AddRange(EnabledApps(SAMLAppType, (flags & 4) != 0 ? null : userName));
            return resp;
        }

        public List<ThirdPartyApp> GetRedirectListforOpenIdUser(string userName) => EnabledApps(OpenIdAppType, userName).ToList();

        // The enabled apps of that type, holding the user when one is named, without their users.
        private IEnumerable<ThirdPartyApp> EnabledApps(string appType, string userName) =>
            Basic(CommServe.apps.Where(app => app.enabled && IsOfType(app, appType) && (userName == null || Holds(app.userNames, userName))));

        /// <summary>
        /// The with-expression copies each record, so clearing userNames on the copy leaves the
        /// stored app's list intact.
        /// </summary>
        private static IEnumerable<ThirdPartyApp> Basic(IEnumerable<ThirdPartyApp> apps) => apps.Select(app => app with { userNames = null });

        private static bool IsOfType(ThirdPartyApp app, string appType) => string.Equals(app.appType, appType, StringComparison.OrdinalIgnoreCase);

        // providerId and appType None, and no appIds, match any.
        private IEnumerable<OAuthApplication> OAuthApps(CCAccountType providerId, CloudApplicationType appType, List<string> appIds) =>
            CommServe.oauthApps.Where(app => (providerId == CCAccountType.eAccountTypeNone || app.providerId == providerId)
                && (appType == CloudApplicationType.kCloudAppTypeNone || app.appType == appType)
                && (appIds.Count == 0 || appIds.Contains(app.appId)));

        public CCGetApplicationInfoResp GetAllCloudConnectorApps(CCGetApplicationInfoReq req, int userId, int localeId) => new CCGetApplicationInfoResp
        {
            error = new GenericEntityResponse(),
            oauthApplications = OAuthApps(req.providerId, req.appType, req.appIds).ToList()
        };

        /// <summary>
        /// appType arrives as an int, so 0 means any type. Only apps registered for
        /// sourceWebconsoleUrl, compared ignoring case, are kept.
        /// </summary>
        public CheckCredentialResp GetAllOAuthAppsForLogin(string sourceWebconsoleUrl, int appType) => new CheckCredentialResp
        {
            oauthApplications = OAuthApps(CCAccountType.eAccountTypeNone, (CloudApplicationType)appType, new List<string>())
                .Where(app => string.Equals(app.webconsoleUrl, sourceWebconsoleUrl, StringComparison.OrdinalIgnoreCase)).ToList()
        };

        /// <summary>
        /// Returns false, with appSecret null, when appId has no stored secret.
        /// </summary>
        public bool GetSecretForApp(string appId, out string appSecret) => CommServe.appSecrets.TryGetValue(appId, out appSecret);

        public List<ThirdPartyApp> GetAllThirdPartyAppsBasic(string appType) =>
            Basic(CommServe.apps.Where(app => appType == null || IsOfType(app, appType))).ToList();

        public List<ThirdPartyApp> GetAllThirdPartyAppForTheLoggedInUser()
        {
            WebSessionInfo.GetLoggedInUserInfo(out UserEntity user);
            // Throws UnauthorizedAccessException when the token has no session. Disabled apps are
            // included.
            return Basic(CommServe.apps.Where(app => Holds(app.userNames, user.userName))).ToList();
        }

        public GenericEntityResponse ProcessSetClientThirdPartyAppPropReq(SetClientThirdPartyAppPropReq req)
        {
            foreach (var app in req.apps)
            {
                var existing = FindApp(app.appName);
                // Add requires the name to be new, while Modify and Delete require it to exist;
                // None behaves like Modify. Apps are processed in order, so a failure leaves the
                // earlier ones already applied.
                if (req.opType == OperationType.Add ? existing != null : existing == null)
                    return Error($"App [{app.appName}] {(existing == null ? "not found" : "exists already")}");
                // Removing and then adding replaces the stored app with the sent one, user list
                // included, and moves it to the end of the list. For Add, existing is null, so
                // nothing is removed.
                CommServe.apps.Remove(existing);
                if (req.opType != OperationType.Delete)
                    CommServe.apps.Add(app);
            }
            return new GenericEntityResponse();
        }

        public GetClientThirdPartyAppPropResp GetSAMLApplicationInfo(GetClientThirdPartyAppPropReq req)
        {
            var app = FindApp(req.appName);
            return app != null && IsOfType(app, SAMLAppType) ? new GetClientThirdPartyAppPropResp { app = app }
                : new GetClientThirdPartyAppPropResp { error = Error($"No SAML app [{req.appName}]") };
        }

        private IEnumerable<CloudServiceSubscription> Subscriptions(int userId) => CommServe.subscriptions.Where(subscription => subscription.userId == userId);

        public GenericEntityResponse SubscribeToCloudService(CloudServiceSubscriptionRequest request, int userId)
        {
            // Each call adds a new entry, so subscribing twice to a service gives two entries.
            // SetCloudServiceDetails then updates only the first, while unsubscribing removes
            // both.
            CommServe.subscriptions.Add(new CloudServiceSubscription { userId = userId, serviceName = request.serviceName, serviceUrl = request.serviceUrl });
            return new GenericEntityResponse();
        }

        // Sets the details of the user's subscription, which completes its setup.
        public GenericEntityResponse SetCloudServiceDetails(SetCloudServiceDetailsReq request, int userId)
        {
            var subscription = Subscriptions(userId).FirstOrDefault(subscription => subscription.serviceName == request.serviceName);
            if (subscription == null)
                return Error($"No subscription to [{request.serviceName}]");
            subscription.details = request.details;
            subscription.setupCompleted = true;
            return new GenericEntityResponse();
        }

        // The commcell's side hands the request on to the service's side.
        public GenericEntityResponse UnsubscribeToCloudService(CloudServiceUnsubscriptionReq request, int userId) =>
            ProcessCloudServiceUnsubscription(request, userId);

        public GenericEntityResponse ProcessCloudServiceUnsubscription(CloudServiceUnsubscriptionReq request, int userId) =>
            CommServe.subscriptions.RemoveAll(subscription => subscription.userId == userId && subscription.serviceName == request.serviceName) > 0
                ? new GenericEntityResponse() : Error($"No subscription to [{request.serviceName}]");

        public List<CloudServiceSubscription> GetCompletedSetupsInCloudService(int userId) =>
            Subscriptions(userId).Where(subscription => subscription.setupCompleted).ToList();

        public List<CloudServiceSubscription> GetCloudServicesForUser(int userId) => Subscriptions(userId).ToList();

        public List<string> GetCloudServiceRouting(string userName) =>
            Subscriptions(FindUser(userName)?.userId ?? 0).Select(subscription => subscription.serviceUrl).ToList();
    }
}
