using System.Collections.Generic;

namespace ModSettings;

/// <summary>
/// Display names for keys and settings.
/// </summary>
internal static class Names
{
    /// <summary>
    /// "OpenLogs" -> "Open Logs", "WebUI" -> "Web UI": underscores become spaces, and a
    /// space goes before a capital that follows a lower-case letter or that starts a
    /// word after an acronym. Text that already holds a space is returned unchanged.
    /// </summary>
    public static string Humanize(string key)
    {
        if (string.IsNullOrEmpty(key) || key.Contains(' ')) return key;
        // The extra capacity of 8 covers typical inserted spaces without regrowth.
        var spaced = new List<char>(key.Length + 8);
        for (int i = 0; i < key.Length; i++)
        {
            char c = key[i];
            if (c == '_')
            {
                spaced.Add(' ');
                continue;
            }
            // "WebUI": 'U' follows lower-case 'b' and gets a space. In "HTTPServer", 'S' follows
            // upper-case 'P' and precedes lower-case 'e', so it starts a new word: "HTTP Server".
            // A capital right after an underscore gets no second space.
            if (i > 0 && char.IsUpper(c) && key[i - 1] != '_' &&
                (char.IsLower(key[i - 1]) || (i + 1 < key.Length && char.IsLower(key[i + 1]) && char.IsUpper(key[i - 1]))))
                spaced.Add(' ');
            spaced.Add(c);
        }
        return new string(spaced.ToArray());
    }
}
