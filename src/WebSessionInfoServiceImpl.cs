/*
 * Builds, once per request, the session that handlers read: the Authtoken header, the client IP,
 * and a case-insensitive map of query and route parameters in which route values override query
 * values of the same name. At construction, the token's credential is resolved to a user through
 * the CommServe's sessions, after any ShortToken key is swapped for the token stored under it.
 * Logger writes to the console, and ParameterException logs itself when created.
 */
using CommServeStandIn;
using CvEntitiesMsg;
using Microsoft.Extensions.Primitives;

namespace GALLANIX.WebServer.Services
{
    public enum Severity { info, error, debug }

    public static class Logger
    {
        public static void Write(Severity severity, string text, string method, int line) =>
            Console.WriteLine($"{DateTime.Now:O} {severity} {method}:{line} {text}");
    }

    public class ParameterException : Exception
    {
        public ParameterException(string message, string method, int line) : base(message) =>
            Logger.Write(Severity.error, message, method, line);
    }

    // The session of one request: its Authtoken, its parameters and the user it is logged in as.
    public class WebSessionInfoServiceImpl
    {
        public enum TokenType { QSDK }

        public static class TokenHelper
        {
            public static void GetTokenParts(string token, out string tokenType, out string credential)
            {
                // Splits at the first space only. "QSDK abc def" gives type "QSDK" and credential
                // "abc def", a token with no space gives an empty credential, and a null token
                // gives two empty strings.
                var parts = (token ?? string.Empty).Split(' ', 2);
                tokenType = parts[0];
                credential = parts.Length > 1 ? parts[1] : string.Empty;
            }

            public static bool IsQSDKTokenType(string tokenType) =>
                string.Equals(tokenType, TokenType.QSDK.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        private const string ShortTokenPrefix = "ShortToken ";
        private readonly CommServe commServe;
        private readonly UserEntity user;

        public string Token { get; }
        public Dictionary<string, StringValues> Parameters { get; } = new(StringComparer.OrdinalIgnoreCase);
        public string ClientIP { get; }
        public int LocaleId { get; set; }

        public WebSessionInfoServiceImpl(IHttpContextAccessor accessor, CommServe commServe)
        {
            this.commServe = commServe;
            var request = accessor.HttpContext.Request;
            Token = request.Headers["Authtoken"];
            ClientIP = accessor.HttpContext.Connection.RemoteIpAddress?.ToString();
            foreach (var query in request.Query) Parameters[query.Key] = query.Value;
            foreach (var route in request.RouteValues) Parameters[route.Key] = route.Value?.ToString();
            TokenHelper.GetTokenParts(Token, out _, out var credential);
            // user stays null when the credential matches no unexpired session. Each
            // GetLoggedInUserInfo overload then decides whether that is an error.
            user = GetUser(credential);
        }

        // The user of a QSDK credential, in its own form or in its short form "ShortToken <key>".
        public UserEntity GetUser(string credential)
        {
            // A short form holds a key into shortUrls. The text stored under that key is read as a
            // full token, "QSDK <credential>", and split again. The prefix match is
            // case-sensitive.
            if (credential.StartsWith(ShortTokenPrefix) && commServe.shortUrls.TryGetValue(credential[ShortTokenPrefix.Length..], out var token))
                TokenHelper.GetTokenParts(token, out _, out credential);
            return commServe.GetSessionUser(credential);
        }

        public void GetLoggedInUserInfo(out UserEntity loggedInUser) =>
            loggedInUser = user ?? throw new UnauthorizedAccessException("No session for this token");

        public void GetLoggedInUserInfo(out Guid userGuid, out int userId, out string accessToken)
        {
            // Without a session, this overload does not throw; it gives Guid.Empty and id 0.
            userGuid = user?.userGUID ?? Guid.Empty;
            userId = user?.userId ?? 0;
            accessToken = Token;
        }
    }
}
