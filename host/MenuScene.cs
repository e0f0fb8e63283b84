// The "Menu" scene: the main menu with its buttons and background videos, and the ship, shop, statistics and
// options screens the menu code opens.
using System;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Builds the Menu scene's objects in code and fills in the references of its menu components,
/// field by field or through Set calls naming members by string.
/// </summary>
public static class MenuScene
{
    /// <summary>Unlock cost (credits) and wave requirement (minutes survived) per SubShipType: invented tuning
    /// values, so that the first unlocks come after a run or two.</summary>
    static readonly (int cost, int wave)[] ShipPrices =
    {
        (0, 0), (100, 0), (150, 0), (200, 1), (250, 2), (300, 3), (350, 4), (400, 5), (500, 10),
    };

    /// <summary>Level dots per shop slot: at least the most levels any shop item has.</summary>
    const int MaxShopLevels = 5;

    /// <summary>
    /// Creates the canvas, camera setup object, backgrounds and main-menu buttons, and wires them
    /// into GeometrySurvivor_MenuScene. It then adds the ship, shop, statistics and options screens
    /// under the same canvas.
    /// </summary>
    public static void Build()
    {
        var canvas = global::Build.Ui("MenuCanvas", null).Add<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        var c = canvas.transform;

        // Placed at (0, 6, -30) and rotated 10 degrees about X, which in Unity tilts its forward
        // axis downward.
        var setup = global::Build.Go("SceneCameraSetup", null, new Vector3(0f, 6f, -30f));
        setup.transform.rotation = Quaternion.Euler(10f, 0f, 0f);

        // Both backgrounds start inactive; the menu component receives both, plus the two video
        // players below.
        var video = global::Build.Go("VideoBackground");
        video.SetActive(false);
        var photo = UiParts.Image(c, "PhotoBackground", "MenuPhoto").gameObject;
        photo.SetActive(false);

        // Six buttons: the menu destroys child 3 at Awake, leaving play, shop, statistics, options, quit (indices 0-4).
        var buttons = global::Build.Ui("MenuButtons", c);
        foreach (var key in new[] { "Menu.Play", "Menu.Shop", "Menu.Statistics", "GLW.Credits", "Menu.Options", "Menu.Quit" })
            MenuButton(buttons.transform, key);
        var onboard = global::Build.Ui("MenuButtonsOnboard", c);
        var loadingProfile = global::Build.Ui("LoadingProfileAnimation", c);
        loadingProfile.SetActive(false);

        var menu = global::Build.Go("MenuScene").Add<GeometrySurvivor_MenuScene>();
        // One object serves as both MainMenuButtonsRoot and MenuButtonsDefault, while the onboard
        // button set is a separate, empty object.
        menu.MainMenuButtonsRoot = menu.MenuButtonsDefault = buttons;
        menu.MenuButtonsOnboard = onboard;
        menu.LoadingProfileAnimation = loadingProfile;
        menu.RootCanvas = canvas;
        menu.SceneCameraSetup = setup;
        menu.VideoBackground = video;
        menu.PhotoBackground = photo;
        // Both players sit under VideoBackground, numbered 1 and 2, each with a clip named after
        // its number.
        menu.VideoPlayerRef = VideoPlayer(video.transform, 1);
        menu.VideoPlayerRef2 = VideoPlayer(video.transform, 2);
        menu.ButtonsAnimationFrequency = 12f; // invented spring: quick with a small overshoot
        menu.ButtonsAnimationDamping = 0.6f;
        menu.ButtonsAnimationOffset = 300f;

        global::Build.Go("GamepadMainMenu").Add<GamepadMainMenu>();
        ChooseShip(c);
        Shop(c);
        Statistics(c);
        OptionsUi.Build(c);
    }

    /// <summary>
    /// Layout: a Root holding the Unselected and Highlight images and a Label localized by key,
    /// with the component keeping all four references.
    /// </summary>
    static void MenuButton(Transform parent, string key)
    {
        var button = global::Build.Ui("Button", parent).Add<UIMenuButton>();
        var root = global::Build.Ui("Root", button.transform).transform;
        button.Root = root.gameObject;
        button.Unselected = UiParts.Image(root, "Unselected", "MenuButton");
        button.Selected = UiParts.Image(root, "Highlight", "MenuButtonSelected");
        button.TextRef = UiParts.Text(root, "Label", key);
    }

    /// <summary>A player drawing a 3 s placeholder clip on its own screen quad (the menu swaps two of them).</summary>
    static VideoPlayer VideoPlayer(Transform parent, int i)
    {
        var player = global::Build.Go("VideoPlayer" + i, parent).Add<VideoPlayer>();
        player.clip = StandIn.Art.Video("MenuBackground" + i, 90, 30);
        // The screen quad is a sibling under the same parent, not a child of the player, and its
        // MeshRenderer becomes the player's target renderer.
        player.targetMaterialRenderer = global::Build.Go("VideoScreen" + i, parent).Add<MeshRenderer>();
        return player;
    }

    /// <summary>The screen part every menu screen has: a fading root under its component's object, a header and
    /// the button prompts.</summary>
    static (T menu, Transform root, TMPro.TextMeshProUGUI prompts) Screen<T>(Transform canvas, string name, string header) where T : Component
    {
        // The component's object is named name and its screen root name + "Screen", so ChooseShip
        // gets "ChooseShipMenu" and "ChooseShipMenuScreen"; the header is localized with the
        // header key.
        var menu = global::Build.Ui(name, canvas).Add<T>();
        var root = UiParts.Screen(menu.transform, name + "Screen").transform;
        UiParts.Text(root, "Header", header, FontType.Header);
        return (menu, root, UiParts.Text(root, "ConsoleButtons"));
    }

    /// <summary>Title, description, cost (in a panel the code hides), coins and big icon of a buy screen.</summary>
    static (Assets.SimpleLocalization.Scripts.LocalizeTextTMP title, Assets.SimpleLocalization.Scripts.LocalizeTextTMP description,
        TMPro.TextMeshProUGUI cost, TMPro.TextMeshProUGUI coins, UnityEngine.UI.Image icon) Details(Transform root)
    {
        // Child order under root: Title, Description, CostPanel (coin icon and Cost), CoinsIcon,
        // Coins, BigIcon. Only the item cost sits in the panel, while the coin count stays
        // directly under root.
        var title = UiParts.Localized(root, "Title", null, FontType.Header);
        var description = UiParts.Localized(root, "Description");
        var costPanel = global::Build.Ui("CostPanel", root).transform;
        UiParts.Image(costPanel, "CoinIcon", "Coin");
        var cost = UiParts.Text(costPanel, "Cost");
        UiParts.Image(root, "CoinsIcon", "Coin");
        return (title, description, cost, UiParts.Text(root, "Coins"), UiParts.Image(root, "BigIcon", null));
    }

    /// <summary>
    /// Builds one slot per SubShipType value, named after that value. Each slot has Selected,
    /// Unselected and Icon images, with Lock and HoldProgress images added in the Set chain.
    /// </summary>
    static void ChooseShip(Transform canvas)
    {
        var (menu, root, prompts) = Screen<ChooseShipMenu>(canvas, "ChooseShipMenu", "Ships.Header");
        var slots = global::Build.Ui("Slots", root);
        foreach (SubShipType id in Enum.GetValues(typeof(SubShipType)))
        {
            var slot = global::Build.Ui(id.ToString(), slots.transform).Add<UIChooseShipSlot>();
            var selected = UiParts.Image(slot.transform, "Selected", "ShipSlotSelected").gameObject;
            var unselected = UiParts.Image(slot.transform, "Unselected", "ShipSlot").gameObject;
            var icon = UiParts.Image(slot.transform, "Icon", null);
            // GetComponent returns null when the ship prefab has no PlayerSubShip, and reading
            // Icon then throws.
            icon.sprite = Ships.Prefab(id).GetComponent<PlayerSubShip>().Icon;
            // The next line indexes ShipPrices by the enum's integer value. Value 3 gives cost 200
            // and wave 1, and with nine entries any value of 9 or more throws
            // IndexOutOfRangeException.
            slot.ShipId = id;
            (slot.Cost, slot.WaveReachedRequirement) = ShipPrices[(int)id];
            // Keys follow the ship id: a value printed as X uses "Ship.X" for the title and
            // "Ship.X.Desc" for the description.
            slot.Title = new TextData("Ship." + id, FontType.Header);
            slot.Description = new TextData("Ship." + id + ".Desc", FontType.Secondary);
            slot.Set("_iconShip", icon).Set("_iconLocked", UiParts.Image(slot.transform, "Lock", "Lock"))
                .Set("_progressIndicator", UiParts.Image(slot.transform, "HoldProgress", "HoldProgress", 0f))
                .Set("_fillingSpeed", 1f) // invented: one second of holding A buys the ship
                .Set("_selectedObjects", new[] { selected }).Set("_unselectedObjects", new[] { unselected });
        }
        // Details is built after the slots, so its children follow the Slots layout under the same
        // root.
        var d = Details(root);
        menu.Set("_chooseShipCanvas", root.gameObject).Set("_buttonsLayout", slots).Set("_title", d.title)
            .Set("_description", d.description).Set("ConsoleButtons", prompts).Set("BigIconRef", d.icon);
        menu.CoinCostUI = d.cost;
        menu.Coins = d.coins;
    }

    /// <summary>
    /// Builds one slot per entry of ShopContent.Types; the details part and its level pips follow
    /// the slots.
    /// </summary>
    static void Shop(Transform canvas)
    {
        var (menu, root, prompts) = Screen<ShopMenu>(canvas, "ShopMenu", "Menu.Shop");
        var slots = global::Build.Ui("Slots", root);
        foreach (var id in ShopContent.Types)
        {
            var slot = global::Build.Ui(id.ToString(), slots.transform).Add<UIShopUpgradeSlot>();
            slot.SelectedObjects = new[] { UiParts.Image(slot.transform, "Selected", "ShopSlotSelected").gameObject };
            slot.UnselectedObjects = new[] { UiParts.Image(slot.transform, "Unselected", "ShopSlot").gameObject };
            slot.IconRef = UiParts.Image(slot.transform, "Icon", "ShopIcon_" + id);
            // Five dots, from MaxShopLevels, each with an empty image and two hidden filled ones.
            slot.UpgradeDotsLayout = UiParts.Dots(slot.transform, "Levels", MaxShopLevels);
            slot.UpgradeId = id;
            slot.CostPerLevel = new int[0]; // read from the ShopData asset when the slot is enabled
            slot.Title = new TextData("Shop." + id, FontType.Header);
            slot.Description = new TextData("Shop." + id + ".Desc", FontType.Secondary);
        }
        var d = Details(root);
        // A second dot row of the same size on the details side; the component stores its
        // GameObject rather than the Transform.
        menu.ActiveItemUpgradeLayoutRoot = UiParts.Dots(root, "LevelPips", MaxShopLevels).gameObject;
        menu.Set("_shopCanvas", root.gameObject).Set("_buttonsLayout", slots).Set("Coins", d.coins).Set("_title", d.title)
            .Set("_description", d.description).Set("_coinCostUI", d.cost).Set("_bigIcon", d.icon)
            .Set("ConsoleButtons", prompts).Set("ConsoleButtonsRight", UiParts.Text(root, "ConsoleButtonsRight"));
    }

    static void Statistics(Transform canvas)
    {
        // Slots are named after MenuStatsId values, skipping none. Each name label is localized
        // with "Stats." plus the id, and every value text shares the "Stats.Value" key.
        var (menu, root, prompts) = Screen<StatisticsMenu>(canvas, "StatisticsMenu", "Menu.Statistics");
        var panel = global::Build.Ui("Panel", root);
        foreach (MenuStatsId id in Enum.GetValues(typeof(MenuStatsId)))
        {
            if (id == MenuStatsId.none) continue;
            var slot = global::Build.Ui(id.ToString(), panel.transform).Add<UIMenuStatisticsSlot>();
            slot.Id = id;
            slot.Selected = UiParts.Image(slot.transform, "Selected", "StatSelected").gameObject;
            slot.Unselected = UiParts.Image(slot.transform, "Unselected", "Stat").gameObject;
            slot.NameRef = UiParts.Text(slot.transform, "Name", "Stats." + id);
            slot.ValueTextRef = UiParts.Localized(slot.transform, "Value", "Stats.Value");
        }
        // The same Upgrades.All() call the Game scene uses for UI_Manager.AllUpgrades.
        menu._allUpgradePrefabs = Upgrades.All();
        menu.Set("Root", root.gameObject).Set("ConsoleButtons", prompts).Set("_panel", panel.transform);
    }
}
