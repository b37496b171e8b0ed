using System;
using System.Collections.Generic;

namespace ModSettings;

/// <summary>
/// Arithmetic for the settings pickers: cycling through a list and landing back on
/// the right entry when the list is rebuilt.
/// </summary>
internal static class Picker
{
    /// <summary>
    /// Wraps an index into the list, in both directions. -1 for an empty list.
    /// </summary>
    public static int Wrap(int index, int count)
    {
        // The double modulo keeps negative indexes positive: Wrap(-1, 3) = ((-1 % 3) + 3) % 3 = 2,
        // and Wrap(4, 3) = 1.
        return count > 0 ? ((index % count) + count) % count : -1;
    }

    /// <summary>
    /// Where a rebuilt list lands: the remembered id when it is still in the list,
    /// otherwise its first entry; -1 for an empty list.
    /// </summary>
    public static int IndexOf(IReadOnlyList<string> ids, string remembered)
    {
        // With an empty list there is no fallback entry, so -1 is returned instead of 0.
        if (ids.Count == 0) return -1;
        for (int i = 0; i < ids.Count; i++)
            if (string.Equals(ids[i], remembered, StringComparison.Ordinal)) return i;
        return 0;
    }
}
