// Test helper: starts the player (host) in its own process with a temporary data folder, types the
// commands and returns what it printed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

public sealed class PlayerSession : IDisposable
{
    public string DataDir { get; }
    readonly bool _ownsDir;

    public PlayerSession(string dataDir = null)
    {
        _ownsDir = dataDir == null;
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "gs-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
    }

    /// <summary>Runs the player on the given command lines (a final quit is added) and returns its output.</summary>
    public string Run(params string[] commands)
    {
        string host = typeof(Player).Assembly.Location;
        var psi = new ProcessStartInfo("dotnet", $"\"{host}\" --data \"{DataDir}\"")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(host),
        };
        using var process = Process.Start(psi);
        var stderr = process.StandardError.ReadToEndAsync();
        var stdout = process.StandardOutput.ReadToEndAsync();
        foreach (var line in commands.Append("quit")) process.StandardInput.WriteLine(line);
        process.StandardInput.Close();
        if (!process.WaitForExit(600_000)) { process.Kill(true); throw new TimeoutException("player did not finish"); }
        return stdout.Result + stderr.Result;
    }

    /// <summary>The blocks that `screen` (or `world`) printed, in order.</summary>
    public static List<string> Blocks(string output, string kind = "screen")
    {
        var blocks = new List<string>();
        int at = 0;
        while ((at = output.IndexOf($"== {kind} ", at, StringComparison.Ordinal)) >= 0)
        {
            int end = output.IndexOf("== end ==", at, StringComparison.Ordinal);
            blocks.Add(output.Substring(at, (end < 0 ? output.Length : end) - at));
            at = end < 0 ? output.Length : end;
        }
        return blocks;
    }

    public void Dispose()
    {
        if (_ownsDir) try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
