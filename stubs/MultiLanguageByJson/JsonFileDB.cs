// Stand-in for the MultiLanguageByJson library: only the members BraraTec calls. A folder holds one
// <culture>.json file per language, a flat JSON object of key to text.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace MultiLanguageByJson.DB
{
    public class JsonFileDB
    {
        private readonly string folder;

        public JsonFileDB(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The texts of one culture; a culture without a file has none.
        /// </summary>
        internal Dictionary<string, string> Load(string culture)
        {
            string path = Path.Combine(folder, culture + ".json");
            if (!File.Exists(path)) return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }
    }
}
