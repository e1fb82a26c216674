// Stand-in for the MultiLanguageByJson library: only the members BraraTec calls. The texts of the
// current culture are read from a JsonFileDB.
using System.Collections.Generic;
using MultiLanguageByJson.DB;

namespace MultiLanguageByJson
{
    public static class MultiLingualService
    {
        private static JsonFileDB db;
        private static Dictionary<string, string> texts = new Dictionary<string, string>();

        public static void Init(JsonFileDB jsonDb, bool option, string culture)
        {
            db = jsonDb;
            UpdateCulture(culture);
        }

        public static void UpdateCulture(string culture)
        {
            texts = db.Load(culture);
        }

        /// <summary>
        /// A key the current culture has no text for is given back as it is.
        /// </summary>
        public static string Get(string key)
        {
            return texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
