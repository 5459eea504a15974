/*
 * What the MainScreen scene file would hold: the GameManager with every manager and the content,
 * the menu's controller and screens, the top panel, the reward boxes, the menu hero, the camera and
 * the input, with their fields and button listeners wired.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SceneKit;

public static class MainScreenScene
{
    /// <summary>
    /// Sets both the size of the BoxSlots array and the loop count in BuildBoxes.
    /// </summary>
    public const int BoxSlots = 4;

    /// <summary>
    /// The GameManager and its managers are built before anything else. EventSystem,
    /// MainScreenPlayer and BoxController are put on the controller before the screens that copy
    /// them from it are built.
    /// </summary>
    public static void Build()
    {
        var gameManager = BuildGameManager();

        var camera = Add<Camera>("MainCamera");
        // The scene camera starts at (0, 1.5, -6). UICameraView gets it together with a second
        // pose, (0, 1.2, -3.5) tilted 8 degrees on x.
        camera.transform.position = new Vector3(0, 1.5f, -6);
        var uiCameraView = Add<UICameraView>("UICameraView");
        uiCameraView.Camera = camera.transform;
        uiCameraView.Position = new Vector3(0, 1.2f, -3.5f);
        uiCameraView.Rotation = new Vector3(8, 0, 0);

        var controller = Add<MainScreenController>("MainScreenController");
        controller.EventSystem = Add<EventSystem>("EventSystem");
        controller.MainScreenPlayer = Content.Ball(Node("MainScreenPlayer"));
        // The menu ball is turned 180 degrees around y.
        controller.MainScreenPlayer.transform.rotation = Quaternion.Euler(0, 180, 0);
        controller.RoofTrapDoor = Add<SkinnedMeshRenderer>("RoofTrapDoor");
        var input = Add<InputController>("InputController");
        input.SceneController = controller;

        var canvas = Add<Canvas>("Canvas").transform;
        BuildCommonScreens(controller, canvas);

        var ui = Add<MainSceneUIController>("UI", canvas);
        var inventory = Add<InventoryViewController>("Inventory", canvas);
        controller.InventoryViewController = inventory;
        var topPanel = Add<MainMenuTopPanel>("TopPanel", canvas);
        ui.MainMenuTopPanel = topPanel;
        topPanel.CoinsPanel = CurrencyView<CurrencyView>("CoinsView", topPanel.transform, CurrencyType.Coins);
        var boxPoints = CurrencyView<BoxPointsView>("BoxPointsView", topPanel.transform, CurrencyType.BoxPoints);
        boxPoints.ProgressBar = Add<Slider>("BoxPointsBar", boxPoints.transform);
        // The inventory drives both the coin view and the box-points view. BoxPointsView also gets
        // a Slider added after the shared setup in CurrencyView.
        inventory.CurrencyViews = new[] {topPanel.CoinsPanel, boxPoints};
        // The network icon Image is created under the top panel, next to the NetworkStatusView
        // rather than inside it.
        Add<NetworkStatusView>("NetworkStatus", topPanel.transform).Image = Image("NetworkStatusIcon", topPanel.transform);
        var back = Add<BackButton>("BackButton", topPanel.transform);
        back.Button = back.gameObject.AddComponent<Button>();
        back.Icon = Image("BackIcon", back.transform);
        back.IconShadow = Image("BackIconShadow", back.transform);
        // The back button holds three sprites, settings, home and back, to swap between on its
        // Icon.
        back.SettingsIcon = Sprite("settings");
        back.HomeIcon = Sprite("home");
        back.BackIcon = Sprite("back");
        topPanel.BackButton = back;

        // Built before the start screen, because start.BoxController copies it from the
        // controller.
        controller.BoxController = BuildBoxes();

        var start = Add<StartScreen>("StartScreen", canvas, false);
        controller.StartScreen = start;
        ui.StartScreen = start;
        start.MainSceneUIController = ui;
        start.BoxController = controller.BoxController;
        // Each mode button lists PlayTapAudio and then the matching start method as listeners.
        start.TrainingButton = Button("TrainingButton", start.transform, controller.PlayTapAudio, controller.StartTrainingGame);
        start.QuickPlayButton = Button("QuickPlayButton", start.transform, controller.PlayTapAudio, controller.StartQuickPlayGame);
        start.CompetitionButton = Button("CompetitionButton", start.transform, controller.PlayTapAudio, controller.StartCompetitionGame);
        controller.HeroNameField = Add<InputField>("HeroNameField", start.transform);
        // The edited text passed by onEndEdit is dropped. SetPlayerName is called without it.
        controller.HeroNameField.onEndEdit.AddListener(name => controller.SetPlayerName());

        var hero = BuildHeroScreen(canvas, ui, uiCameraView, topPanel, controller);
        // The hero screen has to exist before this button, since its listeners hide the start
        // screen and then call hero.ShowHero.
        start.HeroButton = Button("HeroButton", start.transform, controller.PlayTapAudio, start.Hide, hero.ShowHero);
        ui.HeroScreen = hero;
        // The customization screen is created inside BuildHeroScreen, and that same instance is
        // given to the UI controller.
        ui.CustomizationScreen = hero.CustomizationScreen;
        ui.SettingsScreen = BuildSettingsScreen(canvas, ui);
    }

    /// <summary>
    /// Every manager sits on the single GameManager object. Content.FillManagers runs only after
    /// all manager fields are set.
    /// </summary>
    private static GameManager BuildGameManager()
    {
        var go = Node("GameManager");
        var gameManager = go.AddComponent<GameManager>();
        gameManager.PlayerManager = go.AddComponent<PlayerManager>();
        gameManager.SkinManager = go.AddComponent<SkinManager>();
        gameManager.PlayFabManager = go.AddComponent<PlayFabManager>();
        gameManager.ConfigManager = go.AddComponent<ConfigManager>();
        gameManager.RewardsManager = go.AddComponent<RewardsManager>();
        gameManager.LevelManager = go.AddComponent<LevelManager>();
        gameManager.SceneLoader = go.AddComponent<SceneLoader>();
        gameManager.AnalyticsManager = go.AddComponent<AnalyticsManager>();
        gameManager.AdsManager = go.AddComponent<AdsManager>();
        gameManager.AudioManager = go.AddComponent<AudioManager>();
        gameManager.NetworkChecker = go.AddComponent<NetworkChecker>();
        Content.FillManagers(gameManager);
        return gameManager;
    }

    /// <summary>
    /// The screens that every scene controller has: loading, no internet, force update and rewards.
    /// </summary>
    public static void BuildCommonScreens(SceneController controller, Transform canvas)
    {
        var loading = Add<LoadingScreen>("LoadingScreen", canvas);
        loading.ProgressBar = Add<Slider>("LoadingProgress", loading.transform);
        Label("LoadingText", loading.transform, "Loading...");
        controller.LoadingScreen = loading;

        var noInternet = Add<NoInternetConnectionScreen>("NoInternetScreen", canvas);
        Label("NoInternetText", noInternet.transform, "No internet connection");
        Button("RetryButton", noInternet.transform, noInternet.Retry);
        controller.NoInternetConnectionScreen = noInternet;

        var forceUpdate = Add<ForceUpdateScreen>("ForceUpdateScreen", canvas, false);
        Label("ForceUpdateText", forceUpdate.transform, "A new version is out. Please update the game.");
        Button("GoToStoreButton", forceUpdate.transform, forceUpdate.GoToStore);
        controller.ForceUpdateScreen = forceUpdate;

        var rewards = Add<RewardScreen>("RewardScreen", canvas, false);
        // The loop is bounded by the array length, so the 6 alone sets how many reward views
        // (Reward0 to Reward5) exist.
        rewards.RewardViews = new AbstractRewardView[6];
        for (var i = 0; i < rewards.RewardViews.Length; i++)
        {
            var view = Add<ItemRewardView>("Reward" + i, rewards.transform, false);
            view.NameText = Label("RewardName" + i, view.transform);
            view.AmountText = Label("RewardAmount" + i, view.transform);
            view.IconImage = Image("RewardIcon" + i, view.transform);
            rewards.RewardViews[i] = view;
        }

        Button("ContinueRewardsButton", rewards.transform, rewards.Continue);
        controller.RewardScreen = rewards;
    }

    /// <summary>
    /// Child names are derived from the given name. For example, "CoinsView" gives "CoinsViewIcon"
    /// and "CoinsViewAmount". The generic type lets callers set extra fields on BoxPointsView
    /// afterwards.
    /// </summary>
    private static T CurrencyView<T>(string name, Transform parent, CurrencyType type) where T : CurrencyView
    {
        var view = Add<T>(name, parent);
        view.CurrencyType = type;
        view.Icon = Image(name + "Icon", view.transform);
        view.Amount = Label(name + "Amount", view.transform);
        return view;
    }

    private static BoxController BuildBoxes()
    {
        var go = Node("Boxes");
        var boxes = go.AddComponent<BoxController>();
        // The controller's container is its own GameObject, and the slots are parented under it.
        boxes.BoxesContainer = go;
        boxes.BoxSlots = new BoxController.BoxSlotData[BoxSlots];
        for (var i = 0; i < BoxSlots; i++)
        {
            var slot = Add<BoxSlot>("BoxSlot" + i, go.transform);
            // With a spacing of 1.2 and an offset of 1.8, the four slots land at x = -1.8, -0.6,
            // 0.6 and 1.8, centred on 0. A different BoxSlots value would need a new offset to
            // stay centred.
            slot.transform.localPosition = new Vector3(i * 1.2f - 1.8f, 0, 0);
            slot.EmptySlotView = Node("EmptySlot" + i, slot.transform);
            slot.LockedRoot = Node("Locked" + i, slot.transform, false);
            // Each timer text sits under the root it belongs to, so the locked time is under
            // LockedRoot and the unlocking time and ads icon are under UnlockingRoot.
            slot.LockedTimerText = Label("LockedTime" + i, slot.LockedRoot.transform);
            slot.UnlockingRoot = Node("Unlocking" + i, slot.transform, false);
            slot.UnlockingTimerText = Label("UnlockingTime" + i, slot.UnlockingRoot.transform);
            slot.AdsIcon = Node("AdsIcon" + i, slot.UnlockingRoot.transform, false);
            slot.WaitRoot = Node("Wait" + i, slot.transform, false);
            slot.ReadyToOpenRoot = Node("ReadyToOpen" + i, slot.transform, false);
            slot.MeshHolder = Node("BoxMesh" + i, slot.transform).transform;
            slot.Animator = slot.gameObject.AddComponent<Animator>();
            // Every slot has one mesh node each for Common, Enhanced and Rare boxes, all under
            // MeshHolder.
            slot.BoxViews = new[]
            {
                new BoxSlot.BoxView {BoxRarity = BoxRarity.Common, Mesh = Node("CommonBox" + i, slot.MeshHolder, false)},
                new BoxSlot.BoxView {BoxRarity = BoxRarity.Enhanced, Mesh = Node("EnhancedBox" + i, slot.MeshHolder, false)},
                new BoxSlot.BoxView {BoxRarity = BoxRarity.Rare, Mesh = Node("RareBox" + i, slot.MeshHolder, false)},
            };
            // All slots get the same rotation of 200 degrees around y.
            boxes.BoxSlots[i] = new BoxController.BoxSlotData {BoxSlot = slot, SlotRotation = new Vector3(0, 200, 0)};
        }

        return boxes;
    }

    private static HeroScreen BuildHeroScreen(Transform canvas, MainSceneUIController ui, UICameraView uiCameraView, MainMenuTopPanel topPanel, MainScreenController controller)
    {
        var hero = Add<HeroScreen>("HeroScreen", canvas, false);
        hero.MainSceneUiController = ui;
        hero.UiCameraView = uiCameraView;
        hero.MainMenuTopPanel = topPanel;
        hero.EventSystem = controller.EventSystem;
        hero.MainScreenPlayer = controller.MainScreenPlayer;
        hero.CharName = Texts(Label("HeroName", hero.transform));
        hero.Lock = Add<CharacterLock>("HeroLock", hero.transform);
        // BuyCharButton must be assigned before the price label is placed under its transform. The
        // buy and upgrade buttons have no PlayTapAudio listener, while previous, next and
        // customize do.
        hero.BuyCharButton = Button("BuyHeroButton", hero.transform, hero.BuyHero);
        hero.BuyCharText = Label("BuyHeroPrice", hero.BuyCharButton.transform);
        // Only the GameObject of the "Found in boxes" label is kept as BoxView.
        hero.BoxView = Label("HeroBoxHint", hero.transform, "Found in boxes").gameObject;
        Button("PrevHeroButton", hero.transform, controller.PlayTapAudio, hero.SelectPreviousCharacter);
        Button("NextHeroButton", hero.transform, controller.PlayTapAudio, hero.SelectNextCharacter);
        Button("CustomizeButton", hero.transform, controller.PlayTapAudio, hero.ShowCustomizationScreen);

        var panel = Add<UltimateDescriptionPanel>("UltimatePanel", hero.transform);
        panel.Name = Label("UltimateName", panel.transform);
        panel.Description = Label("UltimateDescription", panel.transform);
        panel.Level = Label("UltimateLevel", panel.transform);
        panel.Duration = Label("UltimateDuration", panel.transform);
        panel.Icon = Image("UltimateIcon", panel.transform);
        // The upgrade price label is parented to the upgrade button, so it is created after the
        // button.
        panel.UpgradeButton = Button("UpgradeButton", panel.transform, hero.UpgradeUltimate);
        panel.UpgradePrice = Label("UpgradePrice", panel.UpgradeButton.transform);
        hero.UltimateDescriptionPanel = panel;

        hero.CustomizationScreen = BuildCustomizationScreen(canvas, ui, uiCameraView, topPanel, controller);
        return hero;
    }

    private static CustomizationScreen BuildCustomizationScreen(Transform canvas, MainSceneUIController ui, UICameraView uiCameraView, MainMenuTopPanel topPanel, MainScreenController controller)
    {
        var screen = Add<CustomizationScreen>("CustomizationScreen", canvas, false);
        screen.MainSceneUiController = ui;
        screen.MainScreenPlayer = controller.MainScreenPlayer;
        screen.MainMenuTopPanel = topPanel;
        screen.EventSystem = controller.EventSystem;
        screen.ActiveTabTextColor = Color.white;
        screen.InactiveTabTextColor = Color.black;
        // SubtabsContainer is set before MainTab runs, because each tab puts its sub-tab group
        // under it.
        screen.SubtabsContainer = Node("SubTabs", screen.transform).transform;
        // The character tab gets the Skin, Accessory and Trail slots, and the animations tab gets
        // JumpAnim and WinAnim.
        screen.CharacterTab = MainTab("CharacterTab", screen, uiCameraView, CustomizationSlotType.Skin, CustomizationSlotType.Accessory, CustomizationSlotType.Trail);
        screen.AnimationsTab = MainTab("AnimationsTab", screen, uiCameraView, CustomizationSlotType.JumpAnim, CustomizationSlotType.WinAnim);
        Button("CharacterTabButton", screen.transform, controller.PlayTapAudio, screen.SelectCharacterMainTab);
        Button("AnimationsTabButton", screen.transform, controller.PlayTapAudio, screen.SelectAnimationMainTab);
        screen.Lock = Add<CharacterLock>("ItemLock", screen.transform);
        screen.ItemName = Label("ItemName", screen.transform);
        screen.BuyButton = Button("BuyItemButton", screen.transform, screen.BuyActiveItem);
        screen.BuyText = Label("BuyItemPrice", screen.BuyButton.transform);
        screen.BoxView = Label("ItemBoxHint", screen.transform, "Found in boxes").gameObject;
        Button("PrevItemButton", screen.transform, controller.PlayTapAudio, screen.OnPrevious);
        Button("NextItemButton", screen.transform, controller.PlayTapAudio, screen.OnNext);
        screen.TrailsHolder = Node("TrailsHolder", screen.transform, false);
        // TrailsContainer sits inside TrailsHolder, so it is only shown when the holder is.
        screen.TrailsContainer = Node("TrailsContainer", screen.TrailsHolder.transform).transform;
        return screen;
    }

    private static CustomizerMainTab MainTab(string name, CustomizationScreen screen, UICameraView uiCameraView, params CustomizationSlotType[] slots)
    {
        var tab = Add<CustomizerMainTab>(name, screen.transform);
        // The caption removes "Tab" from the name, so "CharacterTab" becomes "Character" and
        // "AnimationsTab" becomes "Animations".
        tab.Caption = Label(name + "Caption", tab.transform, name.Replace("Tab", ""));
        tab.SubTabsContainer = Node(name + "SubTabs", screen.SubtabsContainer);
        tab.CardFader = Node(name + "Fader", tab.transform);
        // One sub-tab per slot type, in the order given. Names come from the enum's ToString, so
        // Skin gives "SkinTab", "SkinTabButton" and so on.
        tab.SubTabs = new CustomizerSubTab[slots.Length];
        for (var i = 0; i < slots.Length; i++)
        {
            var subTab = Add<CustomizerSubTab>(slots[i] + "Tab", tab.SubTabsContainer.transform);
            subTab.SlotType = slots[i];
            subTab.UiCameraView = uiCameraView;
            subTab.TabButton = Button(slots[i] + "TabButton", subTab.transform, subTab.OnClick);
            subTab.TabCaption = Label(slots[i] + "TabCaption", subTab.transform);
            subTab.TabIcon = Image(slots[i] + "TabIcon", subTab.transform);
            // The selected view is created with false and the deselected view without it, so the
            // two start out different.
            subTab.SelectedView = Node(slots[i] + "TabSelected", subTab.transform, false);
            subTab.DeselectedView = Node(slots[i] + "TabDeselected", subTab.transform);
            tab.SubTabs[i] = subTab;
        }

        return tab;
    }

    private static SettingsScreen BuildSettingsScreen(Transform canvas, MainSceneUIController ui)
    {
        var settings = Add<SettingsScreen>("SettingsScreen", canvas, false);
        settings.MainSceneUIController = ui;
        settings.AudioText = Label("AudioText", settings.transform);
        settings.SensitivityText = Label("SensitivityText", settings.transform);
        Button("AudioButton", settings.transform, settings.ToggleAudio);
        // Each sensitivity button passes the MouseSensitivity value cast to int.
        Button("SensitivitySlowButton", settings.transform, () => settings.SetSensitivity((int) MouseSensitivity.Slow));
        Button("SensitivityNormalButton", settings.transform, () => settings.SetSensitivity((int) MouseSensitivity.Normal));
        Button("SensitivityFastButton", settings.transform, () => settings.SetSensitivity((int) MouseSensitivity.Fast));

        var debug = Add<DebugController>("DebugInfo", settings.transform);
        debug.InfoPanel = Node("DebugInfoPanel", debug.transform, false);
        debug.AplicationVersion = Label("DebugVersion", debug.InfoPanel.transform);
        debug.League = Label("DebugLeague", debug.InfoPanel.transform);
        // The close button lives inside InfoPanel and calls Hide, while the button that calls Show
        // sits on the settings screen itself.
        Button("CloseDebugButton", debug.InfoPanel.transform, debug.Hide);
        Button("DebugInfoButton", settings.transform, debug.Show);
        settings.DebugController = debug;
        return settings;
    }
}
