/*
 * Base for the API tests. Each client it makes sends an Authtoken header, Admin unless another
 * token is given, and the helpers parse replies as JSON nodes. Send fails the test on any
 * non-success status, so tests of 400 and 401 replies use Status, which returns the code instead.
 */
using System.Net.Http.Json;

// Each test class gets its own running app, so its own CommServe stand-in loaded from commserve.json.
public abstract class Api(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    protected const string Admin = "QSDK admin-token", Alice = "QSDK alice-token", Bob = "QSDK bob-token";
    protected readonly WebApplicationFactory<Program> factory = factory;

    protected HttpClient As(string token)
    {
        var client = factory.CreateClient();
        client.DefaultRequestHeaders.Add("Authtoken", token);
        return client;
    }

    protected Task<string> Text(string url, string token = Admin) => As(token).GetStringAsync(url);

    protected async Task<JsonNode> Get(string url, string token = Admin) => JsonNode.Parse(await Text(url, token));

    protected async Task<JsonNode> Send(string url, object body, string token = Admin, string method = "POST")
    {
        var response = await As(token).SendAsync(new(new HttpMethod(method), url) { Content = JsonContent.Create(body) });
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync());
    }

    protected async Task<int> ErrorCode(string url, object body, string token = Admin, string method = "POST") =>
        (int)(await Send(url, body, token, method))["errorCode"];

    /// <summary>
    /// Sends GET when there is no body, and otherwise POSTs the body as JSON.
    /// </summary>
    protected async Task<int> Status(string url, object body = null, string token = Admin) =>
        (int)(body == null ? await As(token).GetAsync(url) : await As(token).PostAsJsonAsync(url, body)).StatusCode;

    // The strings of a list, or the member of each item when one is named.
    protected static string[] Names(JsonNode list, string member = null) =>
        list.AsArray().Select(item => (string)(member == null ? item : item[member])).ToArray();
}
