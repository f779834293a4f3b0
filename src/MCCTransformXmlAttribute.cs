using System.Text.Json;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Options;

namespace GALLANIX.WebServer.Filters
{
    // Lets its route take its request body as XML, as a router commcell sends it: the XML is read
    // into the action's request type and handed on as JSON, so the action binds it as usual.
    public class MCCTransformXmlAttribute : Attribute, IAsyncResourceFilter
    {
        public async Task OnResourceExecutionAsync(ResourceExecutingContext context, ResourceExecutionDelegate next)
        {
            var request = context.HttpContext.Request;
            if (request.ContentType?.Contains("xml", StringComparison.OrdinalIgnoreCase) == true)
            {
                var type = context.ActionDescriptor.Parameters.First(p => p.BindingInfo?.BindingSource == BindingSource.Body).ParameterType;
                var xml = new MemoryStream();
                await request.Body.CopyToAsync(xml);
                xml.Position = 0;
                var options = context.HttpContext.RequestServices.GetRequiredService<IOptions<JsonOptions>>().Value.JsonSerializerOptions;
                request.Body = new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(new XmlSerializer(type).Deserialize(xml), type, options));
                request.ContentType = "application/json";
            }
            await next();
        }
    }
}
