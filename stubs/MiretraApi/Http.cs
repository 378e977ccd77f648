// Stand-in for the Miretra backend: reading requests and writing answers in JSON (Newtonsoft, as the apps use).
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiretraApi
{
    public static class Http
    {
        public static async Task<JObject> Body(HttpContext context)
        {
            using (var reader = new StreamReader(context.Request.Body))
            {
                var text = await reader.ReadToEndAsync();
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
        }

        public static async Task<byte[]> Bytes(HttpContext context)
        {
            using (var memory = new MemoryStream())
            {
                await context.Request.Body.CopyToAsync(memory);
                return memory.ToArray();
            }
        }

        public static IResult Json(object value, int status = StatusCodes.Status200OK)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json", null, status);
        }

        public static IResult Message(int status, string message)
        {
            return Json(new { message }, status);
        }

        /// <summary>
        /// The account of the request's "session" header, or null when the session is unknown.
        /// </summary>
        public static JObject Caller(HttpContext context, Store store)
        {
            return store.AccountBySession(context.Request.Headers["session"].ToString());
        }

        public static IResult UnknownSession()
        {
            return Message(StatusCodes.Status401Unauthorized, "Session is unknown");
        }

        /// <summary>
        /// The address this stand-in is reached at, ending with "/", for the URLs it hands out.
        /// </summary>
        public static string BaseUrl(HttpContext context)
        {
            return context.Request.Scheme + "://" + context.Request.Host + context.Request.PathBase + "/";
        }
    }
}
