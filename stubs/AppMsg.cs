// Stand-in for the maker's AppMsg message library: the requests, responses and enums that this
// web server uses, with only the members that their callers use.
using CvEntitiesMsg;

namespace AppMsg
{
    public enum CCAccountType { eAccountTypeNone = 0, eMicrosoftAzure = 1, eAmazonS3 = 2, eAmazonS3Glacier = 4, eMicrosoftOffice365 = 8, _eRackspaceCloud = 16, eOpenStack = 32, eAmazonS3Aws = 64, eAccountTypeCC = 128 }
    public enum CloudApplicationType { kCloudAppTypeNone = 0, kCloudAppTypeControlPanel = 1 }
    public enum ListPropertyLevels { kListProperties }
    public enum OperationType { None, Add, Modify, Delete }

    public class GenericEntityResponse { public int errorCode; public string errorString; }
    public class CommcellMetadata { public int commcellId; public string commcellGUID, commcellName, commcellUrl, certificate; }
    public class ExchangeCertificateReq { public CommcellMetadata commcellMetadata; }
    public class UpdateServiceCommcellPropertiesReq { public CommcellMetadata commcellMetadata; }
    public class ServiceCommcell { public GenericEntityResponse error; public CommcellMetadata commcellMetadata; public List<string> userNames = new(); }
    public class SetSecurityAssociationsThreeWayAssociationRequest { public List<ServiceCommcell> associations = new(); }
    public class GetServiceCommcellPropertiesListRequest { public int commcellId; public ClientEntity webconsoleClient; public UserEntity userEntity; }
    public class LinkPelvevelIdReq { public string pelvevelId; }
    public class UnLinkPelvevelIdReq { public string pelvevelId; }

    public record ThirdPartyApp { public string appName, appType, url; public bool enabled; public List<string> userNames = new(); }
    public class SetClientThirdPartyAppPropReq { public OperationType opType; public List<ThirdPartyApp> apps = new(); }
    public class GetClientThirdPartyAppPropReq { public string appName; }
    public class GetClientThirdPartyAppPropResp { public GenericEntityResponse error; public ThirdPartyApp app; }
    public class RedirectListResp { public List<CommcellMetadata> commcells = new(); public List<ThirdPartyApp> apps = new(); }

    public class OAuthApplication { public string appId, appName, webconsoleUrl, appSecretForWeb; public CCAccountType providerId; public CloudApplicationType appType; }
    public class CCGetApplicationInfoReq { public ListPropertyLevels propLevel; public CCAccountType providerId; public CloudApplicationType appType; public List<string> appIds = new(); public string sourceWebconsoleUrl; }
    public class CCGetApplicationInfoResp { public GenericEntityResponse error; public List<OAuthApplication> oauthApplications; }

    public class CloudServiceSubscriptionRequest { public string serviceName, serviceUrl; }
    public class CloudServiceSubscription : CloudServiceSubscriptionRequest { public int userId; public string details; public bool setupCompleted; }
    public class SetCloudServiceDetailsReq { public string serviceName, details; }
    public class CloudServiceUnsubscriptionReq { public string serviceName; }
}
