/*
 * Loads and saves the camera list and window layout as indented JSON in a file under the
 * machine-wide application data folder. Load parses the file and sends older-format files,
 * recognised by a NumFrameStores key, through Migrate; it deserialises any other file directly.
 * Save writes the whole object back. Read and write errors are swallowed, so callers get defaults
 * instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace X50Remote
{
    public sealed class CameraConfig
    {
        public int Number { get; set; } = 1;
        public string Name { get; set; } = "";
        public string Ip   { get; set; } = "";
    }

    /// <summary>
    /// Persisted UI state. Stored at
    /// %PROGRAMDATA%\LofasX50Rem\state.json.
    /// </summary>
    public sealed class AppState
    {
        public int Version { get; set; } = 2;

        public List<CameraConfig> Cameras { get; set; } = new();

        public int SelectedIndex { get; set; }
        public bool ConnectOnStart { get; set; }
        public string Page { get; set; } = "";

        public int WindowX { get; set; }
        public int WindowY { get; set; }
        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }
        public bool Maximized { get; set; }

        public static string FilePath
        {
            get
            {
                // The folder is created on every access, so Save can write without checking that
                // it exists.
                string path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ElvovanX50Rem");
                Directory.CreateDirectory(path);
                return Path.Combine(path, "state.json");
            }
        }

        public static AppState Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    JObject root = JObject.Parse(File.ReadAllText(FilePath));
                    if (root["NumFrameStores"] != null) return Migrate(root);

                    // Properties missing from the file keep the defaults set by their
                    // initialisers.
                    return root.ToObject<AppState>() ?? new AppState();
                }
            }
            catch { }

            return new AppState();
        }

        private static AppState Migrate(JObject root)
        {
            AppState state = new AppState();

            JArray? arr = root["FrameStoreData"] as JArray;
            if (arr == null) return state;

            // Cameras are numbered from 1 in array order. An entry that fails to parse is still
            // added, with empty Name and Ip. For example, with three entries and an unreadable
            // second one, the cameras are numbered 1, 2, 3 and camera 2 is blank.
            int i = 1;
            foreach (JToken item in arr)
            {
                CameraConfig cfg = new CameraConfig { Number = i++ };
                try
                {
                    JObject j = JObject.Parse(item.ToString());
                    cfg.Ip   = j["IP"]?.ToString() ?? "";
                    cfg.Name = j["Name"]?.ToString() ?? "";
                }
                catch { }
                state.Cameras.Add(cfg);
            }

            return state;
        }

        public void Save()
        {
            try
            {
                // Saving never writes a NumFrameStores key, so the next Load takes the direct
                // path.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch { }
        }
    }
}
