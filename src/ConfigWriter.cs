using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ModSettings;

/// <summary>
/// Every game setting change in the mod passes through here, so saving is decided in one place.
/// </summary>
/// <remarks>
/// <see cref="ConfigFile.SaveOnConfigSet"/> is off while a value is set, and the changed files are
/// written in a batch, at most once per second, and again on <see cref="Flush"/>.
/// </remarks>
internal static class ConfigWriter
{
    private static readonly HashSet<ConfigFile> Dirty = new HashSet<ConfigFile>();
    private static readonly HashSet<string> LoggedSaveFailures = new HashSet<string>();
    private static readonly SaveSchedule Schedule = new SaveSchedule(1f);

    /// <summary>
    /// Put a value into a setting without writing the whole file. The caller has already decided that
    /// the value is a genuine change.
    /// </summary>
    /// <remarks>
    /// <see cref="ConfigFile.SaveOnConfigSet"/> is put back in the <c>finally</c>, so a setting that
    /// throws does not leave saving off for every other value.
    /// </remarks>
    public static bool Set(ConfigEntryBase entry, object value)
    {
        // Saving is switched off per file, so the other settings of the same file keep their own
        // save behaviour untouched.
        ConfigFile file = entry.ConfigFile;
        bool restore = file.SaveOnConfigSet;
        try
        {
            file.SaveOnConfigSet = false;
            entry.BoxedValue = value;
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Couldn't set {entry.Definition} to '{value}': {e}");
            return false;
        }
        finally { file.SaveOnConfigSet = restore; }
        // A file that had SaveOnConfigSet off before is left to whoever turned it off; only files
        // that would have saved are batched.
        if (restore)
        {
            Dirty.Add(file);
            Schedule.MarkDirty(Time.unscaledTime);
        }
        return true;
    }

    /// <summary>Saves the pending files once the schedule says it is time.</summary>
    public static void Tick(float now)
    {
        if (Schedule.ShouldSave(now)) Save(now);
    }

    /// <summary>Write anything not yet on disk. Idempotent, so it is safe as a close handler.</summary>
    public static void Flush() => Save(Time.unscaledTime);

    private static void Save(float now)
    {
        // Called before the writes, so a MarkDirty from a failed file below starts a fresh wait
        // instead of being wiped.
        Schedule.Saved();
        List<ConfigFile> failed = new List<ConfigFile>();
        foreach (ConfigFile file in Dirty)
        {
            try
            {
                file.Save();
                // A file that saves again may log its next failure once more.
                LoggedSaveFailures.Remove(file.ConfigFilePath);
            }
            catch (Exception e)
            {
                failed.Add(file);
                // Only the first failure per path is logged, so a file that keeps failing does not
                // log once a second.
                if (LoggedSaveFailures.Add(file.ConfigFilePath))
                    Plugin.Log.LogError($"Couldn't save {file.ConfigFilePath}; retrying. {e}");
            }
        }
        // Failed files are added back after the clear, because the set cannot be changed while it
        // is enumerated.
        Dirty.Clear();
        foreach (ConfigFile file in failed)
        {
            Dirty.Add(file);
            Schedule.MarkDirty(now);
        }
    }
}
