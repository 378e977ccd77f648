/*
 * Deep-copies any object by serializing it to JSON with Json.NET and then deserializing it back.
 */
namespace Miretra.Models.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// With default settings the clone is built as the static type T, so a
        /// Miretra.Models.OrderMapResponse passed through a variable typed Api.OrderMapResponse
        /// comes back as the base class. Members that Json.NET skips come back with their default
        /// values.
        /// </summary>
        public static T DeepClone<T>(this T source)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(source));
        }
    }
}
