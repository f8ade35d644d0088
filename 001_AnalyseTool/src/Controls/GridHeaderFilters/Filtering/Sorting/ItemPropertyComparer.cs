using System;
using System.Collections;
using System.ComponentModel;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Sorting
{
    /// <summary>
    /// Comparateur générique pour IComparer, basé sur un chemin de propriété type "A.B.C"
    /// - Ignore la casse (configurable)
    /// - Tri naturel (1,2,10 plutôt que 1,10,2)
    /// - Robuste si valeurs null, propriétés absentes ou types non comparables
    /// </summary>
    public sealed class ItemPropertyComparer : IComparer
    {
        private readonly string[] _path;
        private readonly bool _descending;
        private readonly NaturalStringComparer _natural;

        public ItemPropertyComparer(string sortMemberPath, bool descending, bool ignoreCase = true)
        {
            // The path is split once here, so each comparison only walks the segments: "A.B.C"
            // gives three property lookups per item.
            _path = sortMemberPath.Split('.');
            _descending = descending;
            _natural = ignoreCase
                ? NaturalStringComparer.CurrentCultureIgnoreCase
                : NaturalStringComparer.CurrentCultureCaseSensitive;
        }

        public int Compare(object x, object y)
        {
            var a = GetPathValue(x);
            var b = GetPathValue(y);

            var cmp = CompareValues(a, b);
            // Negating the whole result also moves nulls to the end when sorting descending.
            return _descending ? -cmp : cmp;
        }

        /// <summary>
        /// Returns null as soon as a segment's owner is null or has no property of that name, so
        /// broken paths sort like null values.
        /// </summary>
        private object GetPathValue(object obj)
        {
            var cur = obj;

            for (int i = 0; i < _path.Length; i++)
            {
                if (cur == null) return null;

                // TypeDescriptor honours custom type descriptors, as WPF bindings do. The name
                // match is case-sensitive.
                var pd = TypeDescriptor.GetProperties(cur).Find(_path[i], false);
                if (pd == null) return null;

                cur = pd.GetValue(cur);
            }

            return cur;
        }

        private int CompareValues(object a, object b)
        {
            // Two nulls are equal. In ascending order a null sorts before any value.
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1; // null avant
            if (b == null) return 1;

            // Strings : natural + culture + ignorecase optionnel
            if (a is string sa && b is string sb)
                return _natural.Compare(sa, sb);

            // Si l’un est string et pas l’autre : fallback text
            if (a is string && !(b is string))
                return _natural.Compare(a.ToString(), b.ToString());
            // With one string and one non-string, both are compared as text using natural order,
            // so 5 and "10" order as 5 < 10.
            if (b is string && !(a is string))
                return _natural.Compare(a.ToString(), b.ToString());

            // Si même type et comparable
            if (a is IComparable ca && a.GetType() == b.GetType())
                return ca.CompareTo(b);

            // Fallback : texte
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }
    }
}
