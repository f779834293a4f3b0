/*
 * Base for handlers that answer web requests from the CommServe store. When a handler is built, it
 * takes that store and the session service from the services of the current request, then looks up
 * the store's users, commcells and apps. User and commcell names are matched ignoring case, while
 * app names must match exactly. CVWebHandlerCommServe adds short keys, which GetUser in the
 * session service later swaps back for the text stored under them.
 */
using System.Runtime.CompilerServices;
using AppMsg;
using CommServeStandIn;
using CvEntitiesMsg;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers
{
    public enum UrlConvertionFlag { TokenConversion }

    // What every handler reaches through the request's services: the request's session and the CommServe.
    public abstract class CVWebHandlerBase
    {
        /// <summary>
        /// The initialisers below run when a handler is constructed, so a handler must be created
        /// while a request is in flight. HttpContextAccessor reads the current context through an
        /// AsyncLocal, so one static instance serves every request.
        /// </summary>
        private static readonly HttpContextAccessor accessor = new();
        protected CommServe CommServe { get; } = accessor.HttpContext.RequestServices.GetRequiredService<CommServe>();
        protected WebSessionInfoServiceImpl WebSessionInfo { get; } = accessor.HttpContext.RequestServices.GetRequiredService<WebSessionInfoServiceImpl>();

        /// <summary>
        /// Logs the message under the caller's name and line, which the Caller attributes fill in,
        /// and returns errorCode 1 for the caller to send back.
        /// </summary>
        protected static GenericEntityResponse Error(string errorString, [CallerMemberName] string method = null, [CallerLineNumber] int line = 0)
        {
            Logger.Write(Severity.error, errorString, method, line);
            return new GenericEntityResponse { errorCode = 1, errorString = errorString };
        }

        protected static bool Holds(List<string> userNames, string userName) => userNames.Contains(userName, StringComparer.OrdinalIgnoreCase);

        protected UserEntity FindUser(string userName) =>
            CommServe.users.Find(user => string.Equals(user.userName, userName, StringComparison.OrdinalIgnoreCase));

        protected string UserName(int userId) => CommServe.users.Find(user => user.userId == userId)?.userName;

        // By GUID when one is given, else by id.
        protected ServiceCommcell FindCommcell(string commcellGUID, int commcellId) =>
            CommServe.commcells.Find(commcell => string.IsNullOrEmpty(commcellGUID)
                ? commcell.commcellMetadata.commcellId == commcellId
                : string.Equals(commcell.commcellMetadata.commcellGUID, commcellGUID, StringComparison.OrdinalIgnoreCase));

        protected IEnumerable<CommcellMetadata> CommcellsOf(string userName) =>
            CommServe.commcells.Where(commcell => Holds(commcell.userNames, userName)).Select(commcell => commcell.commcellMetadata);

        protected ThirdPartyApp FindApp(string appName) => CommServe.apps.Find(app => app.appName == appName);
    }

    public class CVWebHandlerCommServe : CVWebHandlerBase
    {
        // Keeps the text under a new short key, which stands for it from then on.
        public string getShortUrl(string text, UrlConvertionFlag flag)
        {
            var key = Guid.NewGuid().ToString("N");
            CommServe.shortUrls[key] = text;
            return key;
        }
    }
}
