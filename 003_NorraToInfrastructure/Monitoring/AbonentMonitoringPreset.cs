/*
 * Stores a list of abonent identifiers as an indented JSON array, in one file per layout. The file
 * sits in a monitoring_preset folder beside the running executable. Load and Save build the same
 * path from the layout id given to the constructor, so a preset reads back only under the same id.
 * Load returns an empty list when no file exists. Save creates the folder when needed and replaces
 * any earlier file.
 */
using Microsoft.Rest.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace NorraTo.Infrastructure.Monitoring
{
    public class AbonentMonitoringPreset: IMonitoringPreset
    {
        private string _layoutId;
        private JsonSerializerSettings _serializationSettings;

        public AbonentMonitoringPreset(string layout_id)
        {
            _layoutId = layout_id;

            // Load and Save share these settings, so a file written by Save is read back with the
            // same date, null and converter rules.
            _serializationSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Serialize,
                ContractResolver = new ReadOnlyJsonContractResolver(),
                Converters = new List<JsonConverter>
                    {
                        new Iso8601TimeSpanConverter()
                    }
            };
        }

        public List<string> Load()
        {
            List<string> abonents = new List<string>();

            string path = GetPresetFilePath();

            // A missing file is the normal first-run case and gives an empty list, not an
            // exception.
            if (!File.Exists(path))
            {
                return abonents;
            }

            using (StreamReader reader = new StreamReader(path))
            {
                // The deserialised value replaces the empty list, so a file holding the JSON
                // literal null makes Load return null.
                abonents = SafeJsonConvert.DeserializeObject<List<string>>(reader.ReadToEnd(), _serializationSettings);
            }

            return abonents;
        }

        public void Save(List<string> abonents)
        {
            // Creates the folder before the StreamWriter opens the file; opening a file in a
            // missing folder would throw.
            CheckPresetDirectory();

            string path = GetPresetFilePath();
            string json = SafeJsonConvert.SerializeObject(abonents, _serializationSettings);

            // Passing false truncates the file, so a shorter list leaves no old entries behind.
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                writer.Write(json);
            }
        }

        private void CheckPresetDirectory()
        {
            string preset_dir_path = GetPresetDirPath();

            if (!Directory.Exists(preset_dir_path))
            {
                Directory.CreateDirectory(preset_dir_path);
            }
        }

        private string GetPresetDirPath()
        {
            // Built from the main module's file rather than the current directory, so the folder
            // is the same whatever directory the process was started in.
            return Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "monitoring_preset");
        }

        private string GetPresetFilePath()
        {
            string dir_path = GetPresetDirPath();
            // Example: layout id "A1" gives <exe folder>/monitoring_preset/Preset-A1.json.
            return Path.Combine(dir_path, "Preset-" + _layoutId + ".json");
        }
    }
}
