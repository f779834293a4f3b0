// Stand-in for the CommServe, the server behind this web server that holds the commcell's data and
// commands its machines (not rebuilt): a plain in-memory store, one per running app, loaded at
// start from commserve.json. Its licence check always refuses.
using System.Text.Json;
using AppMsg;
using CvEntitiesMsg;

namespace CommServeStandIn
{
    public class Session { public string userName; public DateTime expiry; }

    public class CommServe
    {
        public CommcellMetadata commcell;
        public int commcellType;
        public bool redirectEnabled;
        public string cvAccountsUrl;
        public List<UserEntity> users = new();
        public Dictionary<string, Session> sessions = new();
        public List<ServiceCommcell> commcells = new();
        public List<ThirdPartyApp> apps = new();
        public List<OAuthApplication> oauthApps = new();
        public Dictionary<string, string> appSecrets = new();
        public List<CloudServiceSubscription> subscriptions = new();
        public Dictionary<string, int> linkedIds = new();
        public Dictionary<string, string> shortUrls = new();

        public static CommServe Load(string path) =>
            JsonSerializer.Deserialize<CommServe>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true });

        public bool IsLicensed(string feature) => false;

        public UserEntity GetSessionUser(string credential) =>
            sessions.TryGetValue(credential, out var session) && session.expiry > DateTime.UtcNow
                ? users.Find(user => user.userName == session.userName) : null;
    }
}
