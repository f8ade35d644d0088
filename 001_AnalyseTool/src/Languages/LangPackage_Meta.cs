/*
 * Holds a language pack: its metadata plus the raw localization JSON for the application and for
 * each plugin, kept as text until the pack is applied.
 */
using System;
using System.Collections.Generic;

namespace AnalyseTool.Languages
{
    public sealed class LangPackage
    {
        public LangMeta Meta { get; set; } = new LangMeta();
        public string RawAppJson { get; set; } = "{}";
        /// <summary>
        /// Keyed by plugin name taken from the pack's entry file names; each value is that plugin's
        /// JSON.
        /// </summary>
        public Dictionary<string, string> RawPluginJsons { get; set; } = new();
    }

    public sealed class LangMeta
    {
        public string LanguageId { get; set; }
        public string Iso { get; set; }
        public string CountryId { get; set; }
        public string DisplayName { get; set; }
        public string TranslationVersion { get; set; }
        public string Author { get; set; }
        public string Reviewer { get; set; }
        public int? Progress { get; set; }
        public string UpdatedUtc { get; set; }
        public string AppMin { get; set; }
        public string AppMax { get; set; }
        public string AppTarget { get; set; }
    }
}
