using System;
using System.IO;
using BepInEx;
using SnowGlobe;
using Xunit;

// The plug-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the mod through the example's host, with the user's config text.
internal static class Mod
{
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "snowglobe-tests-" + Environment.ProcessId);
    public static string ConfigPath => Path.Combine(Folder, SnowGlobePlugin.Guid + ".cfg");

    public static SnowGlobeItem Load(string config = "")
    {
        Directory.CreateDirectory(Folder);
        BaseUnityPlugin.ConfigFolder = Folder;
        File.WriteAllText(ConfigPath, config);
        return Host.Start();
    }

    public static void Run(float seconds)
    {
        for (int i = 0; i < MathF.Round(seconds / Host.Frame); i++) Host.Step();
    }

    public static string Logged(Action action)
    {
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(console); }
        return log.ToString();
    }

    // Runs the action with a file or folder beside the plug-in moved away.
    public static void Without(string relativePath, Action action)
    {
        string path = Path.Combine(AppContext.BaseDirectory, relativePath), away = path + ".away";
        Action<string, string> move = Directory.Exists(path) ? Directory.Move : File.Move;
        move(path, away);
        try { action(); } finally { move(away, path); }
    }
}
