// Stand-in for CodingSeb.Localization.Loaders: LocalizationLoader and a JSON loader that reads a
// translation file's text (nested objects make dotted text ids; the language id comes from the file name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CodingSeb.Localization.Loaders
{
    public interface ILocalizationFileLoader
    {
    }

    public class LocalizationLoader
    {
        public static LocalizationLoader Instance { get; } = new LocalizationLoader();

        public List<ILocalizationFileLoader> FileLanguageLoaders { get; } = new();

        internal void AddTranslation(string textId, string languageId, string text) =>
            Loc.Instance.AddTranslation(textId, languageId, text);
    }

    public enum JsonFileLoaderLangIdDecoding
    {
        /// <summary>The language id is the file name segment just before ".loc.json": "app.hu-HU@default.loc.json" gives "hu-HU@default".</summary>
        InFileNameBeforeExtension,
    }

    public class JsonFileLoader : ILocalizationFileLoader
    {
        public JsonFileLoaderLangIdDecoding LangIdDecoding { get; set; }

        public void LoadFromString(string json, LocalizationLoader loader, string fileName)
        {
            string name = Path.GetFileName(fileName);
            name = name.EndsWith(".loc.json", StringComparison.OrdinalIgnoreCase)
                ? name.Substring(0, name.Length - ".loc.json".Length)
                : Path.GetFileNameWithoutExtension(name);
            string languageId = name.Substring(name.LastIndexOf('.') + 1);

            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                throw new FormatException($"{fileName}: the root of a translation file must be a JSON object.");
            Load(document.RootElement, null, languageId, loader, fileName);
        }

        private static void Load(JsonElement element, string prefix, string languageId, LocalizationLoader loader, string fileName)
        {
            foreach (var property in element.EnumerateObject())
            {
                string textId = prefix == null ? property.Name : prefix + "." + property.Name;
                switch (property.Value.ValueKind)
                {
                    case JsonValueKind.Object:
                        Load(property.Value, textId, languageId, loader, fileName);
                        break;
                    case JsonValueKind.String:
                        loader.AddTranslation(textId, languageId, property.Value.GetString());
                        break;
                    default:
                        throw new FormatException($"{fileName}: \"{textId}\" must be a text or an object.");
                }
            }
        }
    }
}
