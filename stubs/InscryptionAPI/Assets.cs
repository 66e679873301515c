// Stand-in for the modding API's texture helper (images embedded in a mod's assembly) and its modded save data
// (values kept as JSON, written beside the game's save and read back by a new process).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace InscryptionAPI.Helpers
{
    public static class TextureHelper
    {
        /// <summary>Finds the embedded resource whose name ends with the given file name.</summary>
        public static Texture2D GetImageAsTexture(string pathCard, Assembly target)
        {
            string resource = target.GetManifestResourceNames().First(n => n.EndsWith("." + pathCard) || n == pathCard);
            using Stream stream = target.GetManifestResourceStream(resource);
            using MemoryStream bytes = new();
            stream.CopyTo(bytes);
            Texture2D texture = new(2, 2);
            texture.LoadImage(bytes.ToArray());
            return texture;
        }
    }
}

namespace InscryptionAPI.Saves
{
    public static class ModdedSaveManager
    {
        private static ModdedSaveData runState;

        /// <summary>Read from the save file in the game folder on first use, so that a new process continues the run.</summary>
        public static ModdedSaveData RunState => runState ??= File.Exists(FilePath) ? JsonConvert.DeserializeObject<ModdedSaveData>(File.ReadAllText(FilePath)) : new ModdedSaveData();

        internal static string FilePath => Path.Combine(Paths.GameRootPath, "ModdedSaveFile.json");

        internal static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(RunState, Formatting.Indented));
    }

    public class ModdedSaveData
    {
        [JsonProperty]
        private Dictionary<string, Dictionary<string, JToken>> values = new();

        public void SetValueAsObject<T>(string guid, string key, T value)
        {
            if (!values.TryGetValue(guid, out Dictionary<string, JToken> mod)) values[guid] = mod = new();
            mod[key] = value == null ? null : JToken.FromObject(value);
        }

        /// <summary>The default (null) when nothing was saved under the key.</summary>
        public T GetValueAsObject<T>(string guid, string key)
        {
            if (values.TryGetValue(guid, out Dictionary<string, JToken> mod) && mod.TryGetValue(key, out JToken value) && value != null && value.Type != JTokenType.Null)
                return value.ToObject<T>();
            return default;
        }
    }
}
