// The Game scene's UI: the HUD, UI_Manager with UIPauseMenu (one object), the upgrade, defeat, victory, results and
// mutation screens, and the options screen of the pause menu.
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the Game scene's UI in code. Each part is a GameObject from global::Build. The components
/// that drive it get their references through public fields, or through Set calls that name a
/// member by string, so renaming such a member is not caught by the compiler.
/// </summary>
public static class GameUi
{
    /// <summary>Weapon slots on the HUD: six weapons, the magnet and Wonder's extra slot (hidden for other ships).</summary>
    const int Slots = 8;

    /// <summary>
    /// Order matters twice here: the weapon slot transforms are made before UI_Manager so they can
    /// be handed to it, and the HideOnStart object comes last, after every screen it refers to.
    /// </summary>
    public static void Build()
    {
        var canvas = global::Build.Ui("GameCanvas", null).Add<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        var c = canvas.transform;

        var hud = global::Build.Ui("HUD", c).Add<UIGeneralHUD>();
        var general = global::Build.Ui("GeneralUI", hud.transform);
        hud.GeneralUI = general;
        var g = general.transform;
        hud.TextTime = UiParts.Text(g, "Time").gameObject;
        hud.Set("_level", UiParts.Text(g, "Level")).Set("_credits", UiParts.Text(g, "Credits"));
        // A fill of 0 makes the bar image start empty; the visible fill is the separate XPFill
        // child stored as ExperienceBarVisual.
        hud.ExperienceBarRoot = UiParts.Image(g, "XPBar", "XPBar", 0f).rectTransform;
        hud.ExperienceBarVisual = global::Build.Ui("XPFill", hud.ExperienceBarRoot).GetComponent<RectTransform>();
        hud.HealtBarPointsRoot = global::Build.Ui("Health", g);
        // Every pip starts inactive, so none shows until the HUD code turns pips on.
        for (int i = 0; i < 10; i++) UiParts.Image(hud.HealtBarPointsRoot.transform, "Pip", "HealthPip").gameObject.SetActive(false); // PlayerHealth's limit
        var slots = new Transform[Slots];
        var slotRow = global::Build.Ui("WeaponSlots", g).transform;
        // Each slot gets a Frame as child 0 and a hidden Icon as child 1; these same transforms
        // become UI_Manager.SlotIcons below.
        for (int i = 0; i < Slots; i++)
        {
            slots[i] = global::Build.Ui("Slot" + i, slotRow).transform;
            UiParts.Image(slots[i], "Frame", "WeaponSlot");
            UiParts.Image(slots[i], "Icon", null).gameObject.SetActive(false);
        }
        hud.RandomizerPopUpRootRef = RandomizerPopUp(g);

        var manager = global::Build.Ui("UIManager", c).Add<UI_Manager>();
        manager.RootCanvas = canvas;
        manager.SlotIcons = slots;
        manager.AllUpgrades = Upgrades.All(); // every upgrade a card may offer
        // An empty array rather than null: a foreach over it runs zero times instead of throwing.
        manager.DemoUpgrades = new ShipUpgrades[0];
        // UpgradeScreen also writes UpgradeSlotsLayout and ConsoleButtons into the manager, which
        // is why it takes the manager and not just the canvas.
        manager.UpgradeScreen = UpgradeScreen(c, manager);
        manager.DefeatScreen = EndScreen(c, "DefeatScreen", "GAME OVER");
        manager.VictoryScreen = EndScreen(c, "VictoryScreen", "VICTORY");
        // The pause menu shares the UIManager object with UI_Manager instead of getting an object
        // of its own.
        PauseMenu(c, manager.gameObject.Add<UIPauseMenu>());
        Statistics(c);
        Mutation(c);
        OptionsUi.Build(c);
        // UI_Manager.Start reads an Image under the first upgrade slot, which only an active screen yields: the
        // upgrade screen is built shown and hidden once every Start has run.
        global::Build.Go("HideUpgradeScreen").Add<HideOnStart>().Target = manager.UpgradeScreen;
    }

    /// <summary>
    /// Layout: a Frame holding Back and Icon images, then Name and Level texts. The popup is built
    /// hidden and handed to the HUD as a RectTransform.
    /// </summary>
    static RectTransform RandomizerPopUp(Transform parent)
    {
        var popup = global::Build.Ui("RandomizerPopUp", parent);
        var frame = global::Build.Ui("Frame", popup.transform).transform;
        UiParts.Image(frame, "Back", "PopupFrame");
        UiParts.Image(frame, "Icon", null);
        UiParts.Localized(popup.transform, "Name");
        UiParts.Localized(popup.transform, "Level");
        popup.SetActive(false);
        return popup.GetComponent<RectTransform>();
    }

    static GameObject UpgradeScreen(Transform canvas, UI_Manager manager)
    {
        var root = UiParts.Screen(canvas, "UpgradeScreen");
        // Undoes the SetActive(false) done by UiParts.Screen, for the reason given at the end of
        // Build.
        root.SetActive(true);
        UiParts.Text(root.transform, "Header", "GLW.Upgrade", FontType.Header);
        var layout = global::Build.Ui("Slots", root.transform);
        for (int i = 0; i < 3; i++)
        {
            // Each of the three cards holds, in child order, Card, Selected, Icon, Title, Level,
            // Description, DetailsTitle and DetailsDescription, and the slot keeps a reference to
            // each.
            var slot = global::Build.Ui("Card" + i, layout.transform).Add<UIVampireUpgradeSlot>();
            var t = slot.transform;
            slot.UnselectedImage = UiParts.Image(t, "Card", "UpgradeCard").gameObject;
            slot.SelectedImage = UiParts.Image(t, "Selected", "UpgradeCardSelected").gameObject;
            slot.IconRef = UiParts.Image(t, "Icon", null);
            slot.Title = UiParts.Localized(t, "Title", null, FontType.Primary);
            slot.Level = UiParts.Localized(t, "Level", null, FontType.Primary);
            slot.Description = UiParts.Localized(t, "Description");
            slot.DetailsTitle = UiParts.Localized(t, "DetailsTitle", null, FontType.Primary);
            slot.DetailsDescription = UiParts.Localized(t, "DetailsDescription");
        }
        manager.UpgradeSlotsLayout = layout;
        manager.ConsoleButtons = UiParts.Text(root.transform, "ConsoleButtons");
        return root;
    }

    /// <summary>
    /// Defeat and victory share this shape. The header is plain text, not localized, and the prompt
    /// pairs the A/cross button with the "GLW.Continue" key by array position.
    /// </summary>
    static GameObject EndScreen(Transform canvas, string name, string header)
    {
        var root = UiParts.Screen(canvas, name);
        UiParts.Text(root.transform, "Header").text = header;
        UiParts.Text(root.transform, "ConsoleButtons").text = GameBoot.HelperBuildButtonUI(new[] { GamepadButtonId.A_or_CROSS }, new[] { "GLW.Continue" });
        return root;
    }

    static void PauseMenu(Transform canvas, UIPauseMenu pause)
    {
        var root = UiParts.Screen(canvas, "PauseScreen");
        UiParts.Text(root.transform, "Header").text = "PAUSED";
        var rows = global::Build.Ui("PauseButtons", root.transform);
        foreach (var label in new[] { "Resume", "Restart", "Options", "Quit to menu" }) // the order UIPauseMenu's indexes mean
        {
            // Same structure as the main menu's buttons: a Root with unselected and highlight
            // images and a label, but here the label is literal text instead of a localization
            // key.
            var button = global::Build.Ui("Button", rows.transform).Add<UIMenuButton>();
            var r = global::Build.Ui("Root", button.transform).transform;
            button.Root = r.gameObject;
            button.Unselected = UiParts.Image(r, "Unselected", "MenuButton");
            button.Selected = UiParts.Image(r, "Highlight", "MenuButtonSelected");
            button.TextRef = UiParts.Text(r, "Label");
            button.TextRef.text = label;
        }
        // The Set calls chain, so the screen root and the button column go into the same
        // UIPauseMenu.
        pause.Set("_pauseScreen", root).Set("_pauseButtonsLayout", rows);
    }

    static void Statistics(Transform canvas)
    {
        // UIStatistics sits on its own object, and the results screen is built as its child rather
        // than directly under the canvas.
        var stats = global::Build.Ui("UIStatistics", canvas).Add<UIStatistics>();
        var root = UiParts.Screen(stats.transform, "StatisticsScreen");
        var r = root.transform;
        UiParts.Text(r, "Header").text = "RESULTS";
        var weapons = global::Build.Ui("WeaponStats", r).transform;
        for (int i = 0; i < Slots; i++) // child 1 name, 2 icon, 3 kills (UIStatistics)
        {
            var slot = global::Build.Ui("Weapon" + i, weapons).transform;
            UiParts.Image(slot, "Frame", "WeaponStatFrame");
            UiParts.Localized(slot, "Name");
            UiParts.Image(slot, "Icon", null);
            UiParts.Text(slot, "Kills");
            slot.gameObject.SetActive(false);
        }
        // Adds a row whose Label is localized when a key is given and otherwise shows the label
        // argument itself. It returns the Value text so the call can feed Set directly;
        // Stat("Time", null) shows "Time" and returns that row's Value.
        TMP_Text Stat(string label, string key)
        {
            var row = global::Build.Ui(label, r).transform;
            if (key != null) UiParts.Text(row, "Label", key); else UiParts.Text(row, "Label").text = label;
            return UiParts.Text(row, "Value");
        }
        // The argument expressions in the chain below run left to right. So the Time, Kills, Level
        // and Credits rows and then NewRecord are added under r after Timeline, and Timeline then
        // gets Filler, DeathStamp, Start and WeaponStamps in that order.
        var timeline = global::Build.Ui("Timeline", r).transform;
        stats.Set("_graphAndStatsScreen", root).Set("_weaponStats", weapons)
            .Set("_timeSurvived", Stat("Time", null)).Set("_kills", Stat("Kills", null))
            .Set("_level", Stat("Level", "GLW.Level")).Set("_credits", Stat("Credits", "GLW.Credits"))
            .Set("_newRecord", NewRecord(r))
            .Set("_timelineFiller", UiParts.Image(timeline, "Filler", "TimelineFill", 0f))
            .Set("_deathTimeStamp", global::Build.Ui("DeathStamp", timeline).GetComponent<RectTransform>())
            .Set("_startTimelinePosReference", global::Build.Ui("Start", timeline).GetComponent<RectTransform>())
            .Set("_weaponTimeStamps", global::Build.Ui("WeaponStamps", timeline).transform);
        stats.ConsoleButtons = UiParts.Text(r, "ConsoleButtons");

        // The per-weapon balancing table (an editor-only path of UIStatistics): a hidden screen and its row prefab.
        var balancing = global::Build.Ui("WeaponStatisticsScreen", stats.transform);
        balancing.SetActive(false);
        // The row prefab carries four text columns, Column0 to Column3, and becomes the slot
        // prefab for the table's Rows layout.
        var row = global::Build.Prefab("WeaponStatsRow");
        for (int i = 0; i < 4; i++) UiParts.Text(row.transform, "Column" + i);
        stats.Set("_weaponStatisticsScreen", balancing).Set("_weaponStatsLayout", global::Build.Ui("Rows", balancing.transform))
            .Set("_weaponsStatsSlotPrefab", row).Set("_timeOfDeath", UiParts.Text(balancing.transform, "TimeOfDeath"));
    }

    /// <summary>
    /// Returns the GameObject, since _newRecord receives the object rather than the text component.
    /// </summary>
    static GameObject NewRecord(Transform parent)
    {
        var text = UiParts.Text(parent, "NewRecord");
        text.text = "NEW RECORD!";
        return text.gameObject;
    }

    static void Mutation(Transform canvas)
    {
        var mutation = global::Build.Ui("UIMutation", canvas).Add<UIMutation>();
        var root = UiParts.Screen(mutation.transform, "MutationScreen");
        var r = root.transform;
        UiParts.Text(r, "Header").text = "MUTATION";
        // _mutationScreen is written directly as a field, while the other references go through
        // Set by name.
        mutation._mutationScreen = root;
        mutation.Set("_title", UiParts.Localized(r, "Title", null, FontType.Header)).Set("_description", UiParts.Localized(r, "Description"))
            .Set("_spriteIcon", UiParts.Image(r, "Icon", null).gameObject);
        mutation.ConsoleButtons = UiParts.Text(r, "ConsoleButtons");
    }
}

/// <summary>Host helper: hides an object once the scene's Start messages have run (it is created after their owners).</summary>
public sealed class HideOnStart : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before Start runs; GameUi.Build sets it in the same statement that adds the
    /// component.
    /// </summary>
    public GameObject Target;

    /// <summary>
    /// Deactivates Target, then destroys its own object so the hide happens only once; a null
    /// Target throws here before the Destroy is reached.
    /// </summary>
    void Start()
    {
        Target.SetActive(false);
        Destroy(gameObject);
    }
}
