// Stand-in for CodingSeb.Localization (core): Loc holds the loaded texts per text id and language,
// Tr returns the current language's text or the default text, and reports a missing one.
using System;
using System.Collections.Generic;

namespace CodingSeb.Localization
{
    public class Loc
    {
        public static Loc Instance { get; } = new Loc();

        /// <summary>text id -> language id -> text</summary>
        internal Dictionary<string, Dictionary<string, string>> Translations { get; } = new();

        public string CurrentLanguage { get; set; }

        public bool LogOutMissingTranslations { get; set; }

        public event EventHandler<LocalizationMissingTranslationEventArgs> MissingTranslationFound;

        public static string Tr(string textId, string defaultText) => Instance.Translate(textId, defaultText);

        private string Translate(string textId, string defaultText)
        {
            string language = CurrentLanguage;
            if (textId != null && language != null
                && Translations.TryGetValue(textId, out var texts) && texts.TryGetValue(language, out var text))
                return text;

            if (LogOutMissingTranslations)
                MissingTranslationFound?.Invoke(this, new LocalizationMissingTranslationEventArgs(textId, language));
            return defaultText;
        }

        internal void AddTranslation(string textId, string languageId, string text)
        {
            if (!Translations.TryGetValue(textId, out var texts))
                Translations[textId] = texts = new Dictionary<string, string>();
            texts[languageId] = text;
        }
    }

    public class LocalizationMissingTranslationEventArgs : EventArgs
    {
        public LocalizationMissingTranslationEventArgs(string textId, string languageId)
        {
            TextId = textId;
            LanguageId = languageId;
        }

        public string TextId { get; }

        public string LanguageId { get; }
    }
}
