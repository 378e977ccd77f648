// Stand-in for the Miretra backend: what both apps use. Uploaded images are kept and served back by URL.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace MiretraApi
{
    public static class SharedRoutes
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            app.MapGet("images/{id}", (string id) =>
            {
                var image = store.Image(id);
                return image == null ? Http.Message(StatusCodes.Status404NotFound, "Image not found") : Results.File(image.Content, image.MimeType);
            });
        }

        /// <summary>
        /// Keeps an uploaded image and answers its id and the URL it is served at.
        /// </summary>
        public static (string Id, string Url, string MimeType) KeepImage(HttpContext context, Store store, byte[] content)
        {
            var mimeType = MimeTypeOf(content);
            var id = store.AddImage(content, mimeType);
            return (id, Http.BaseUrl(context) + "images/" + id, mimeType);
        }

        private static string MimeTypeOf(byte[] content)
        {
            if (content.Length > 3 && content[0] == 0x89 && content[1] == 'P' && content[2] == 'N' && content[3] == 'G')
            {
                return "image/png";
            }

            return content.Length > 1 && content[0] == 0xFF && content[1] == 0xD8 ? "image/jpeg" : "application/octet-stream";
        }
    }
}
