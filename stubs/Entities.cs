// Stand-ins for the maker's CvEntitiesMsg and DM2ContentIndexingMsg message libraries: only the
// members that this web server uses.
using AppMsg;

namespace CvEntitiesMsg
{
    public class UserEntity { public int userId; public string userName; public Guid userGUID; }
    public class ClientEntity { public int clientId; public string hostName; }
}

namespace DM2ContentIndexingMsg
{
    public class CheckCredentialResp { public int errorCode; public string errorString, token; public List<OAuthApplication> oauthApplications; }
}
