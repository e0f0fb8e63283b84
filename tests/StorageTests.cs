// Issue 3: the options and the profile go through AbstractStorage and come back with their marked values.
using System.IO;
using Xunit;

public class StorageTests
{
    static T RoundTrip<T>(IAbstractStorageDataClass root)
    {
        string path = Path.Combine(Path.GetTempPath(), "gs-storage-" + System.Guid.NewGuid().ToString("N") + ".bin");
        try
        {
            new AbstractStorage(root).Save(path);
            return (T)AbstractStorage.Load(File.ReadAllBytes(path));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void OptionsKeepMarkedValuesAndDefaultTheOthers()
    {
        var options = new GameSettings.RootData { Language = SupportedLanguages.DE, UserHasChangeLanguage = true, JoystickDeadZoneThreshold = 0.9f };
        options.Audio.MusicVolumeStep = 3;
        options.Graphics.Antialiasing = UnityEngine.Rendering.Universal.AntialiasingMode.SubpixelMorphologicalAntiAliasing;
        options.Gameplay.CameraZoom = CameraZoomLevel.Far;
        options.KeyboardHotkeys.Add(new GameSettings.HotkeyData { ActionId = HotkeyId.Menu, KeyboardKey = UnityEngine.KeyCode.P });

        var loaded = RoundTrip<GameSettings.RootData>(options);
        Assert.Equal(SupportedLanguages.DE, loaded.Language);
        Assert.True(loaded.UserHasChangeLanguage);
        Assert.Equal(3f, loaded.Audio.MusicVolumeStep);
        Assert.Equal(0.3f, loaded.Audio.MusicVolume, 3);
        Assert.Equal(UnityEngine.Rendering.Universal.AntialiasingMode.SubpixelMorphologicalAntiAliasing, loaded.Graphics.Antialiasing);
        Assert.Equal(CameraZoomLevel.Far, loaded.Gameplay.CameraZoom);
        Assert.Equal(UnityEngine.KeyCode.P, Assert.Single(loaded.KeyboardHotkeys).KeyboardKey);
        Assert.Equal(0.3f, loaded.JoystickDeadZoneThreshold); // not a storage field
    }

    [Fact]
    public void ProfileKeepsProgressButNotTheRun()
    {
        var profile = new PlayerProfile.ProfileData { MetaCurrency = 77, LongestTimeAlive = 312.5f, CurrentPlayerShipID = SubShipType.Drifter };
        profile.ShopUpgrades.Add(new PlayerProfile.ShopUpgradeData { ID = ShopUpgradeType.ExtraCredits, CurrentLevel = 2, MaxLevel = 3 });
        profile.SubShips.Add(new PlayerProfile.SubShipData { ID = SubShipType.Drifter, IsLocked = false });
        profile.WeaponsPicks.Add(new PlayerProfile.WeaponPicks(WeaponId.Orbiters, 4));
        profile.Statistics.Runs = 9;
        profile.Session.CreditsCollected = 55;

        var loaded = RoundTrip<PlayerProfile.ProfileData>(profile);
        Assert.Equal(77, loaded.MetaCurrency);
        Assert.Equal(312.5f, loaded.LongestTimeAlive);
        Assert.Equal(SubShipType.Drifter, loaded.CurrentPlayerShipID);
        Assert.Equal(2, loaded.GetShopUpgradeData(ShopUpgradeType.ExtraCredits).CurrentLevel);
        Assert.False(loaded.GetSubShipData(SubShipType.Drifter).IsLocked);
        Assert.Null(loaded.GetSubShipData(SubShipType.Greedy));
        Assert.Equal(WeaponId.Orbiters, loaded.GetFavouriteWeapon());
        Assert.Equal(9, loaded.Statistics.Runs);
        Assert.Equal(0, loaded.Session.CreditsCollected); // the run is not saved
    }
}
