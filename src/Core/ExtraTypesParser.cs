/*
 * Splits a comma- or semicolon-separated string into a set of trimmed, non-empty names; "Hoarder;
 * ,x" yields "Hoarder" and "x".
 */
using System;
using System.Collections.Generic;

namespace SpellBrigadeHealthBars.Core;

/// <summary>The mini-boss type-name list the config gives, as a comma/semicolon separated string.</summary>
public static class ExtraTypesParser
{
    static readonly char[] Separators = { ',', ';' };

    public static HashSet<string> Parse(string text)
    {
        // Matching ignores case, so "hoarder" and "Hoarder" count as one entry.
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(text))
        {
            return set;
        }
        foreach (var raw in text.Split(Separators))
        {
            var v = raw.Trim();
            // Blank pieces from doubled or trailing separators trim to nothing and are skipped.
            if (v.Length > 0)
            {
                set.Add(v);
            }
        }
        return set;
    }
}
