using System;
using System.Collections.Generic;

namespace SpellBrigadeHealthBars.Core;

/// <summary>
/// Which non-boss enemies get the mini-boss bar, decided from the enemy's type
/// id and its type name.
/// </summary>
public static class MiniBossRule
{
    /// <summary>
    /// The game's own elite list, a few named types, any type whose name starts
    /// with "Elite", and the names the config adds.
    /// </summary>
    public static bool Qualifies(int typeId, string typeName, bool isBoss,
        ISet<int> eliteTypes, ISet<string> extraNames) =>
        !isBoss && (
            eliteTypes.Contains(typeId) ||
            typeName == "HydraHealer" ||
            typeName == "Hoarder" ||
            typeName.StartsWith("Elite", StringComparison.Ordinal) ||
            extraNames.Contains(typeName));
}
