using Newtonsoft.Json.Linq;
using System;
using System.IO;


namespace AnalyseTool.Workers
{
    internal class ThemeElement
    {
        public string? Source { get; set; }
        public string? ThemeName { get; set; }
        public AnalyseToolPluginContracts.ThemeBaseType ThemeBaseType { get; set; }
        public string? RawJson { get; set; }

        /// <summary>
        /// Reads the whole file into RawJson even when it is not a JSON object or lacks a Header;
        /// only the header fields stay null then. Parse errors from malformed JSON propagate to the
        /// caller.
        /// </summary>
        public static ThemeElement LoadFromJson(string path)
        {
            if (!File.Exists(path))
                throw new Exception("File does not exist");

            // 1. Nyers JSON beolvasása fájlból
            string json = File.ReadAllText(path);

            // 2. Beágyazott objektum létrehozása, és nyers JSON hozzárendelése
            var element = new ThemeElement { RawJson = json };

            // 3. JSON parse és mezők olvasása
            var root = JToken.Parse(json) as JObject;
            if (root != null)
            {
                var header = root["Header"] as JObject;
                string? baseType = (string?)header?["BaseType"];

                element.Source = (string?)header?["Source"];
                element.ThemeName = (string?)header?["Name"];
                // Only "Dark", "dark" or "1" select Dark; any other value, including a missing
                // BaseType or "DARK", falls back to Light.
                element.ThemeBaseType = (baseType == "Dark" || baseType == "dark" || baseType == "1")
                    ? AnalyseToolPluginContracts.ThemeBaseType.Dark
                    : AnalyseToolPluginContracts.ThemeBaseType.Light;
            }

            return element;
        }
    }
}
