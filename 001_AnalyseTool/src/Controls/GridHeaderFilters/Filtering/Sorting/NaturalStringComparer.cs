using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Sorting
{
    /// <summary>
    /// Tri naturel pour chaînes:
    /// "2" &lt; "10", "item2" &lt; "item10", tri culture-aware, casse ignorée en option.
    /// Implémente IComparer&lt;string&gt; ET IComparer (utile pour ListCollectionView / IComparable-like usage).
    /// </summary>
    public sealed class NaturalStringComparer : IComparer<string>, IComparer
    {
        /// <summary>
        /// The culture is captured when the type initialises, so a later change to CurrentCulture
        /// is not seen by these shared instances.
        /// </summary>
        public static readonly NaturalStringComparer CurrentCultureIgnoreCase =
            new NaturalStringComparer(CultureInfo.CurrentCulture, ignoreCase: true);

        public static readonly NaturalStringComparer CurrentCultureCaseSensitive =
            new NaturalStringComparer(CultureInfo.CurrentCulture, ignoreCase: false);

        private readonly CompareInfo _cmp;
        private readonly CompareOptions _opt;

        public NaturalStringComparer(CultureInfo culture, bool ignoreCase)
        {
            _cmp = culture.CompareInfo;
            _opt = ignoreCase ? CompareOptions.IgnoreCase : CompareOptions.None;
        }

        // IComparer non générique (utile pour certains usages de WPF/CollectionView)
        public int Compare(object x, object y)
        {
            // Non-string items are compared through ToString. A null item stays null and sorts
            // first.
            return Compare(x?.ToString(), y?.ToString());
        }

        // IComparer<string>
        public int Compare(string a, string b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1;
            if (b == null) return 1;

            int ia = 0, ib = 0;

            while (ia < a.Length && ib < b.Length)
            {
                bool aDigit = char.IsDigit(a[ia]);
                bool bDigit = char.IsDigit(b[ib]);

                // Bloc numérique des deux côtés -> comparaison numérique naturelle
                if (aDigit && bDigit)
                {
                    int startA = ia;
                    while (ia < a.Length && char.IsDigit(a[ia])) ia++;

                    int startB = ib;
                    while (ib < b.Length && char.IsDigit(b[ib])) ib++;

                    // Trim zeros
                    int na0 = startA;
                    while (na0 < ia && a[na0] == '0') na0++;

                    int nb0 = startB;
                    while (nb0 < ib && b[nb0] == '0') nb0++;

                    // Leading zeros are skipped before the lengths are compared. "007" vs "12"
                    // gives lengths 1 and 2, so 7 < 12. No integer is parsed, so digit runs of any
                    // length cannot overflow.
                    int lenA = ia - na0;
                    int lenB = ib - nb0;

                    if (lenA != lenB)
                        return lenA.CompareTo(lenB);

                    // Compare digit par digit
                    for (int k = 0; k < lenA; k++)
                    {
                        // With equal significant lengths, comparing digit characters left to right
                        // matches numeric order.
                        char ca = a[na0 + k];
                        char cb = b[nb0 + k];
                        if (ca != cb) return ca.CompareTo(cb);
                    }

                    // Si numériquement identique, l'ordre des zéros sert de départage
                    // ex "2" vs "02" -> on départage via longueur d'origine
                    int aZerosLen = na0 - startA;
                    // For equal values, fewer leading zeros sort first, so "2" < "02" and the
                    // order stays total.
                    int bZerosLen = nb0 - startB;
                    if (aZerosLen != bZerosLen)
                        return aZerosLen.CompareTo(bZerosLen);

                    // Both indexes already point past their digit runs.
                    continue;
                }

                // Sinon comparaison char/texte via CompareInfo (culture-aware)
                if (aDigit != bDigit)
                {
                    // chiffres avant lettres (choix : digits first)
                    return aDigit ? -1 : 1;
                }

                // Text is compared one character at a time, so culture rules apply per character
                // and not to multi-character sequences.
                int cmp = _cmp.Compare(a, ia, 1, b, ib, 1, _opt);
                if (cmp != 0) return cmp;

                // When one string is a prefix of the other, the length left over decides after the
                // loop: "item" < "item2".
                ia++; ib++;
            }

            // Tout comparé, le plus court est plus petit
            return (a.Length - ia).CompareTo(b.Length - ib);
        }
    }
}
