/*
 * Gives controllers typed access to the request's query and route parameters, which the scoped
 * session service keeps, and to its headers. Each lookup converts the raw text through
 * ConvertValue. It parses enums by name, ignoring case, and other types with the invariant
 * culture. A value that fails to convert, or a required parameter that is absent, becomes a
 * ParameterException, which the middleware in Program turns into a 400 reply.
 */
using System.Globalization;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;

namespace GALLANIX.WebServer.Controllers
{
    public class CVControllerBase : ControllerBase
    {
        protected WebSessionInfoServiceImpl WebSessionInfo { get; }

        public CVControllerBase(IServiceProvider provider) =>
            WebSessionInfo = provider.GetRequiredService<WebSessionInfoServiceImpl>();

        protected T GetConvertParameter<T>(string name, string method) =>
            WebSessionInfo.Parameters.TryGetValue(name, out var value)
                ? ConvertValue<T>(name, value, method)
                : throw new ParameterException($"Missing parameter [{name}]", method, 18);

        protected T GetConvertParameter<T>(string name, T defaultValue, string method) =>
            WebSessionInfo.Parameters.TryGetValue(name, out var value) ? ConvertValue<T>(name, value, method) : defaultValue;

        protected T GetConvertHeaderValue<T>(string name, T defaultValue, string method) =>
            Request.Headers.TryGetValue(name, out var value) ? ConvertValue<T>(name, value, method) : defaultValue;

        private static T ConvertValue<T>(string name, StringValues value, string method)
        {
            try
            {
                // Enum.Parse also accepts digits, so "2" gives the member whose value is 2.
                return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true)
                    : (T)Convert.ChangeType((string)value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw new ParameterException($"Invalid value [{value}] for parameter [{name}]", method, 36);
            }
        }
    }
}
