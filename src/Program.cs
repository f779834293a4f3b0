/*
 * Runs the web server with one CommServe store, loaded from commserve.json and shared by all
 * requests, and with a session service per request. Its JSON includes fields. The middleware
 * answers ParameterException with 400 and UnauthorizedAccessException with 401, with the
 * exception's message as the body.
 */
using CommServeStandIn;
using GALLANIX.WebServer.Services;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddJsonOptions(options => options.JsonSerializerOptions.IncludeFields = true);
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton(CommServe.Load(Path.Combine(AppContext.BaseDirectory, "commserve.json")));
builder.Services.AddScoped<WebSessionInfoServiceImpl>();
var app = builder.Build();
app.Use(async (context, next) =>
{
    try { await next(); }
    catch (Exception e) when (e is ParameterException or UnauthorizedAccessException)
    {
        context.Response.StatusCode = e is ParameterException ? 400 : 401;
        await context.Response.WriteAsync(e.Message);
    }
});
app.MapControllers();
app.Run();
