using System;
using System.Collections.Generic;
using System.IO;

namespace SpellBrigadeHealthBars;

/// <summary>
/// Logging that reaches the player.
///
/// Every line goes both to BepInEx's log and to our own file,
/// <BepInEx>/SpellBrigadeHealthBars.log, flushed on every line. Errors go
/// through ErrorThrottled so a failure that repeats every Update cannot flood
/// the log.
/// </summary>
internal static class ModLog
{
    /// <summary>The STEP text that marks a session that ended cleanly.</summary>
    public const string CleanExit = "clean exit";

    private static BepInEx.Logging.ManualLogSource _log;
    private static StreamWriter _file;
    private static readonly HashSet<string> Once = new HashSet<string>();
    private static readonly Dictionary<string, float> Throttle = new Dictionary<string, float>();

    /// <summary>Where the lines go, so a warning can say where to look.</summary>
    public static string FilePath => System.IO.Path.Combine(BepInEx.Paths.BepInExRootPath, "SpellBrigadeHealthBars.log");

    /// <summary>The previous session's log, kept when the current session reuses FilePath.</summary>
    public static string PreviousFilePath => System.IO.Path.Combine(BepInEx.Paths.BepInExRootPath, "SpellBrigadeHealthBars.prev.log");

    /// <summary>
    /// The last step of the previous session, if that session did not exit
    /// cleanly. A clean exit or a session without steps leaves this null.
    /// </summary>
    public static string PreviousCrashStep { get; private set; }

    /// <summary>
    /// Must run before every other ModLog call. Until it has, lines go nowhere, and Step and ToFile
    /// write only once the file below is open.
    /// </summary>
    public static void Init(BepInEx.Logging.ManualLogSource log)
    {
        _log = log;
        PreviousCrashStep = null;
        try
        {
            if (System.IO.File.Exists(FilePath))
            {
                // Keep the previous session's log; its last lines are what a
                // crash report needs.
                System.IO.File.Copy(FilePath, PreviousFilePath, overwrite: true);

                // The last "STEP" line names where the previous session was
                // standing. A session that ends with anything else (a crash,
                // ALT+F4, a kill) never wrote the marker.
                string last = null;
                // The old file is copied and scanned here, before FileMode.Create below empties it
                // for this session.
                foreach (var line in System.IO.File.ReadAllLines(FilePath))
                {
                    // ToFile writes the level "STEP " and then a separating space, so the marker
                    // has two spaces, as in "12:00:00.000 STEP  Load: done".
                    int i = line.IndexOf(" STEP  ", StringComparison.Ordinal);
                    if (i >= 0)
                        last = line.Substring(i + " STEP  ".Length).Trim();
                }
                // If the file had no STEP line, last stays null and no crash is reported.
                if (last != null && last != CleanExit)
                    PreviousCrashStep = last;
            }
        }
        catch (Exception e)
        {
            log.LogWarning($"Could not read the previous {FilePath}: {e.Message}");
        }

        try
        {
            // FileMode.Create empties the previous session's file. FileShare.ReadWrite lets the
            // player open the log while the game runs. AutoFlush keeps every line on disk even if
            // the process dies without closing the file.
            _file = new StreamWriter(new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            { AutoFlush = true };
            _file.WriteLine($"{Plugin.Name} {Plugin.Version} log, started {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            if (PreviousCrashStep != null)
                _file.WriteLine($"Previous session did not exit cleanly; its last step was: {PreviousCrashStep} (log kept as SpellBrigadeHealthBars.prev.log)");
        }
        catch (Exception e)
        {
            log.LogWarning($"Could not open {FilePath}: {e.Message}");
        }
    }

    public static void Info(string msg) { _log?.LogInfo(msg); ToFile("INFO ", msg); }
    public static void Warn(string msg) { _log?.LogWarning(msg); ToFile("WARN ", msg); }
    public static void Error(string msg) { _log?.LogError(msg); ToFile("ERROR", msg); }
    public static void Debug(string msg) { _log?.LogDebug(msg); ToFile("DEBUG", msg); }

    /// <summary>
    /// A checkpoint for the log file only, never the console. When the game
    /// later hangs, the last STEP line in SpellBrigadeHealthBars.log shows how
    /// far the session got.
    /// </summary>
    public static void Step(string msg) => ToFile("STEP ", msg);

    /// <summary>
    /// Like Step, but only the first time per key in a session. For steps that
    /// would otherwise repeat often enough to bury the other lines.
    /// </summary>
    public static void StepOnce(string key, string msg)
    {
        // The "step:" prefix keeps a StepOnce key apart from an InfoOnce or WarnOnce key that has
        // the same name.
        if (Once.Add("step:" + key)) Step(msg);
    }

    public static void InfoOnce(string key, string msg)
    {
        if (Once.Add(key)) Info(msg);
    }

    public static void WarnOnce(string key, string msg)
    {
        if (Once.Add(key)) Warn(msg);
    }

    /// <summary>
    /// For an error that may repeat every scan or every Update: logs it once
    /// per key, and then at most once every <paramref name="seconds"/>.
    /// </summary>
    public static void ErrorThrottled(string key, Exception ex, float now, float seconds = 10f)
    {
        float last;
        // The first error for a key always logs. After that, with seconds 10 and a logged error at
        // now 3.0, the next one logs from now 13.0. now must come from the same clock on every
        // call.
        if (Throttle.TryGetValue(key, out last) && now - last < seconds) return;
        Throttle[key] = now;
        Error($"[{key}] {ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}");
    }

    private static void ToFile(string level, string msg)
    {
        // Before Init, or if the file could not be opened, lines reach only BepInEx's log.
        if (_file == null) return;
        try
        {
            // The empty catch means a failed write never throws into the caller.
            lock (_file) _file.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {msg}");
        }
        catch { }
    }
}
