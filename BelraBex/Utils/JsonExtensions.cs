using Newtonsoft.Json;

namespace BelraBex.Utils
{
    /// <summary>
    /// Writes an object as JSON text.
    /// </summary>
    public static class JsonExtensions
    {
        public static string ConvertJsonToString(this object pObject)
        {
            return JsonConvert.SerializeObject(pObject);
        }
    }
}
