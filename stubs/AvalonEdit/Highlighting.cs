// Stand-in for ICSharpCode.AvalonEdit.Highlighting: the highlighting definitions AnalyseTool asks for, by name or
// file extension, each holding the named colours AnalyseTool recolours (no highlighting rules).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }

        HighlightingColor GetNamedColor(string name);
    }

    public class HighlightingColor
    {
        public HighlightingBrush Foreground { get; set; }
    }

    public abstract class HighlightingBrush
    {
    }

    public class SimpleHighlightingBrush : HighlightingBrush
    {
        public SimpleHighlightingBrush(Color color)
        {
            Color = color;
        }

        internal Color Color { get; }
    }

    internal class HighlightingDefinition : IHighlightingDefinition
    {
        private readonly Dictionary<string, HighlightingColor> _colors;

        public HighlightingDefinition(string name, string[] extensions, params string[] colorNames)
        {
            Name = name;
            Extensions = extensions;
            _colors = colorNames.ToDictionary(x => x, _ => new HighlightingColor());
        }

        public string Name { get; }

        internal string[] Extensions { get; }

        /// <summary>Null for a name the definition does not have.</summary>
        public HighlightingColor GetNamedColor(string name) => _colors.TryGetValue(name, out var color) ? color : null;
    }

    public class HighlightingManager
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();

        private readonly List<HighlightingDefinition> _definitions = new()
        {
            new HighlightingDefinition("C#", new[] { ".cs" }),
            new HighlightingDefinition("ASP/XHTML", new string[0]),
            new HighlightingDefinition("Json", new[] { ".json" }, "Bool", "String", "Number", "Null", "FieldName", "Punctuation"),
            new HighlightingDefinition("XmlDoc", new string[0], "XmlString", "DocComment", "XmlPunctuation", "KnownDocTags"),
        };

        /// <summary>Null when no definition has that name.</summary>
        public IHighlightingDefinition GetDefinition(string name) => _definitions.FirstOrDefault(x => x.Name == name);

        /// <summary>Null when no definition has that file extension (".cs", not "C#").</summary>
        public IHighlightingDefinition GetDefinitionByExtension(string extension) =>
            _definitions.FirstOrDefault(x => x.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
    }
}
