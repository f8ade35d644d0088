/*
 * Keeps a table of language packs keyed by language id and switches the running application to one
 * of them. Init must run first: it registers a JSON loader with the localization library once and
 * loads four built-in packs from embedded resources. It then reads every file in the Languages
 * data folder as a zip pack, so a folder pack with a built-in id replaces it. Apply feeds the
 * chosen pack's JSON into the localization library, sets the current language, and notifies
 * plugins and grids.
 */
using CodingSeb.Localization;
using CodingSeb.Localization.Loaders;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace AnalyseTool.Languages
{
    public static class LangService
    {
        /// <summary>
        /// A later load overwrites an earlier entry with the same LanguageId.
        /// </summary>
        public static readonly Dictionary<string, LangPackage> Packages = new();
        public static string CurrentLanguageId { get; private set; } = "hu-HU@default";

        /// <summary>
        /// Keeps repeated Init calls from adding a second JSON loader; the packs themselves are
        /// simply reloaded over the old entries.
        /// </summary>
        private static bool _loaderPrepared = false;

        public static void Init()
        {
            if (!_loaderPrepared)
            {
                LocalizationLoader.Instance.FileLanguageLoaders.Add(new JsonFileLoader());
                _loaderPrepared = true;
            }

            LoadEmbedded("Languages.app.hu-HU@default.loc.json", new LangMeta { LanguageId = "hu-HU@default", Iso = "hu-HU", DisplayName = "Magyar" , TranslationVersion="built-in", CountryId= "HU"});
            LoadEmbedded("Languages.app.hu-HU@old.loc.json",     new LangMeta { LanguageId = "hu-HU@old",     Iso = "hu-HU", DisplayName = "Magyar (Angolos)" , TranslationVersion = "built-in", CountryId = "HU"});
            LoadEmbedded("Languages.app.en-US@default.loc.json", new LangMeta { LanguageId = "en-US@default", Iso = "en-US", DisplayName = "English" , TranslationVersion = "built-in", CountryId = "US" });
            LoadEmbedded("Languages.app.de-DE@default.loc.json", new LangMeta { LanguageId = "de-DE@default", Iso = "de-DE", DisplayName = "Deutsch", TranslationVersion = "built-in", CountryId = "DE" });

            // The packs of the Languages folder beside Plugins and Themes; one with a built-in id replaces it.
            var packFolder = Path.Combine(AnalyseTool.Workers.ApplicationDirectories.AppDataFolder, "Languages");
            if (Directory.Exists(packFolder))
                foreach (var file in Directory.GetFiles(packFolder))
                    TryAddKpLang(file);
        }


        private static void LoadEmbedded(string resourcePath, LangMeta meta)
        {
            var asm = Assembly.GetExecutingAssembly();
            var full = asm.GetName().Name + "." + resourcePath;

            using var stream = asm.GetManifestResourceStream(full);
            if (stream == null) return;

            using var sr = new StreamReader(stream);
            var json = sr.ReadToEnd();

            Packages[meta.LanguageId] = new LangPackage
            {
                Meta = meta,
                RawAppJson = json
            };
        }


      

        /// <summary>
        /// A pack needs meta.json and app.loc.json at the zip root; entries under plugins/ that end
        /// in .loc.json become plugin strings. Any failure drops that file silently. This covers a
        /// missing entry, a bad zip, unreadable JSON, and a meta with no LanguageId, which makes
        /// the dictionary indexer throw.
        /// </summary>
        private static void TryAddKpLang(string filePath)
        {
            try
            {
                using var fs = File.OpenRead(filePath);
                using var zip = new ZipArchive(fs, ZipArchiveMode.Read);

                var metaEntry = zip.GetEntry("meta.json")
                    ?? throw new InvalidDataException("meta.json hiányzik");

                LangMeta meta;
                using (var s = metaEntry.Open())
                {
                    meta = System.Text.Json.JsonSerializer.Deserialize<LangMeta>(s) ?? new LangMeta();
                }

                var appEntry = zip.GetEntry("app.loc.json")
                    ?? throw new InvalidDataException("app.loc.json hiányzik");

                string appJson;
                using (var s = appEntry.Open())
                using (var sr = new StreamReader(s))
                    appJson = sr.ReadToEnd();

                var pkg = new LangPackage { Meta = meta, RawAppJson = appJson };

                foreach (var e in zip.Entries.Where(e => e.FullName.StartsWith("plugins/") && e.FullName.EndsWith(".loc.json")))
                {
                    // Only the last extension is removed, so "plugins/Reports.loc.json" is stored
                    // under "Reports.loc".
                    var pluginKey = Path.GetFileNameWithoutExtension(e.Name);
                    using var s = e.Open();
                    using var sr = new StreamReader(s);
                    pkg.RawPluginJsons[pluginKey] = sr.ReadToEnd();
                }

                Packages[meta.LanguageId] = pkg;
            }
            catch (Exception) { /* üresen nyeljük */ }
        }


        /// <summary>
        /// An unknown id returns without changing anything. The app JSON and each plugin JSON are
        /// loaded under made-up file names that carry the language id, and the loader is set to
        /// read the id from the name. The plugin key keeps each plugin's file name distinct.
        /// </summary>
        public static void Apply(string languageId)
        {
            if (!Packages.TryGetValue(languageId, out var pkg)) return;
             

            var loader = new JsonFileLoader
            {
                LangIdDecoding = JsonFileLoaderLangIdDecoding.InFileNameBeforeExtension
            };

            loader.LoadFromString(pkg.RawAppJson, LocalizationLoader.Instance, $"app.{pkg.Meta.LanguageId}.loc.json");

            foreach (var kv in pkg.RawPluginJsons)
            {
                loader.LoadFromString(kv.Value, LocalizationLoader.Instance, $"plugin.{kv.Key}.{pkg.Meta.LanguageId}.loc.json");
            }

            // The library's current language is switched before CurrentLanguageId and the plugin
            // notification, so plugins reacting to the change already see the new strings.
            Loc.Instance.CurrentLanguage = languageId;
            CurrentLanguageId = languageId;
            AnalyseTool.Services.PluginLoader.LanguageChange(pkg);

            // Grids are refreshed last, after the current language is already set: the header
            // filters of the windows (pop-ups too) and of every page, shown or not, once the pages
            // are built. Setting DisplayName again re-evaluates the page's menu name.
            AnalyseTool.Controls.GridHeaderFilters.Filtering.Behaviors.GridFiltering.RefreshAllRegisteredGrids();
            foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                AnalyseTool.Controls.GridHeaderFilters.Filtering.Behaviors.FilterHeaderLocalizationHelper.RefreshAll(window);
            if (AnalyseTool.Services.PluginLoader.PagesLoaded)
                foreach (var page in AnalyseTool.Services.PagesHost.AllPage)
                {
                    page.DisplayName = page.DisplayName;
                    AnalyseTool.Controls.GridHeaderFilters.Filtering.Behaviors.FilterHeaderLocalizationHelper.RefreshAll(page.PageContent);
                }





        }
    }
}
