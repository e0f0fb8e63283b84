// Test helper: the player booted inside the test process, for the rules that a test sets up and reads through the
// game's own objects (SingletonMonoBehaviour instances, Engine.Live). The engine is one per process, so every test that
// uses it is in the InProcess collection, which runs alone.
using System;
using System.Linq;
using System.Text;
using StandIn;
using Xunit;

[CollectionDefinition(nameof(InProcess), DisableParallelization = true)]
public sealed class InProcessCollection { }

public sealed class InProcess : IDisposable
{
    readonly PlayerSession _folder = new PlayerSession();

    /// <summary>The Debug.Log lines so far.</summary>
    public readonly StringBuilder Log = new StringBuilder();

    public string DataDir => _folder.DataDir;

    /// <summary>Boots the player as `dotnet run --project host -- --waves N` does; `profile` fills a profile saved before.</summary>
    public InProcess(Action<PlayerProfile.ProfileData> profile = null, int waves = 1)
    {
        if (profile != null) PlayerSession.WriteProfile(DataDir, profile);
        Waves.Loaded = waves;
        Player.Boot(new EngineOptions { DataPath = DataDir, Log = line => Log.AppendLine(line) });
    }

    /// <summary>Types the commands, then returns what `world` prints.</summary>
    public string Send(params string[] commands)
    {
        foreach (var c in commands) Player.Command(c);
        return WorldDump.Text();
    }

    /// <summary>Types the commands, then returns what `screen` prints.</summary>
    public string Screen(params string[] commands)
    {
        foreach (var c in commands) Player.Command(c);
        return ScreenDump.Text();
    }

    /// <summary>The upgrade added to the player's ship as a picked card adds it; its weapon object.</summary>
    public static T Take<T>(IdUpgrade id) where T : ShipUpgrades
    {
        var handler = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>();
        handler.AddNewUpgrade(SingletonMonoBehaviour<UI_Manager>.Instance.AllUpgrades.First(u => u.ID == id));
        return (T)handler.GetExistingUpgradeRef(id);
    }

    /// <summary>Runs frames for the given simulated seconds.</summary>
    public void Wait(float seconds) => Engine.Run(seconds);

    public void Dispose() => _folder.Dispose();
}
