/*
 * The game's content as the project's assets would hold it: characters with their skins, colours
 * and ultimates, trails, the managers' configs and sounds, and the ball that the menu hero and the
 * race prefab share. Ids are those of stubs/PlayFab/title.json.
 */
using System.Collections.Generic;
using UnityEngine;
using static SceneKit;

public static class Content
{
    /// <summary>
    /// Number of accessory objects built per character in a ball, with slot 0 as the "none" object.
    /// </summary>
    public const int AccessorySlots = 11;

    /// <summary>
    /// Rows follow the PlayerSkinCharacter order. The row index also picks the character's two
    /// entries in Colors and sets the order of the skin pack's templates.
    /// </summary>
    private static readonly (string Id, PlayerSkinRarity Rarity, PlayerSkinCharacter Character, UltimateType Ultimate, bool Tail)[] Characters =
    {
        ("char_roller", PlayerSkinRarity.Common, PlayerSkinCharacter.Roller, UltimateType.Gravity, false),
        ("char_spiky", PlayerSkinRarity.Rare, PlayerSkinCharacter.Spiky, UltimateType.Ghost, true),
        ("char_cubey", PlayerSkinRarity.Legendary, PlayerSkinCharacter.Cubey, UltimateType.Torpedo, false),
    };

    /// <summary>
    /// Two colours per character row, so six for three rows; a new row needs two more colours, or
    /// Colors[i * 2] goes out of range.
    /// </summary>
    private static readonly Color[] Colors =
    {
        new Color(0.9f, 0.3f, 0.2f), new Color(0.2f, 0.5f, 0.9f), new Color(0.3f, 0.8f, 0.3f),
        new Color(0.9f, 0.8f, 0.2f), new Color(0.6f, 0.3f, 0.8f), new Color(0.9f, 0.5f, 0.7f),
    };

    public static void FillManagers(GameManager gameManager)
    {
        var skinManager = gameManager.SkinManager;
        // The pack asset is fetched first, and its templates are replaced at the end, once every
        // character is built.
        skinManager.PlayerSkinPack = Asset<PlayerSkinPack>("PlayerSkinPack");
        var templates = new List<PlayerCharacterTemplate>();
        for (var i = 0; i < Characters.Length; i++)
        {
            var c = Characters[i];
            // Substring(5) drops the "char_" prefix, so "char_roller" gives "roller". That short
            // name names the asset, the head mesh and the skin materials.
            var name = c.Id.Substring(5);
            var template = Asset<PlayerCharacterTemplate>(name);
            // Fields of the fetched template are set from the row, replacing whatever values it
            // held before.
            template.PlayFabId = c.Id;
            template.Rarity = c.Rarity;
            template.Character = c.Character;
            template.UltimateType = c.Ultimate;
            template.ShowTail = c.Tail;
            template.Mesh = Mesh(name + "_head");
            // Each character gets two skins whose ids are built from the short name: roller gives
            // skin_roller_1 and skin_roller_2.
            template.Skins = new[]
            {
                new PlayerCharacterTemplate.SkinMaterial {PlayFabId = "skin_" + name + "_1", Material = Material(name + "_classic", Color.white)},
                new PlayerCharacterTemplate.SkinMaterial {PlayFabId = "skin_" + name + "_2", Material = Material(name + "_striped", Color.white)},
            };
            // Row i takes the Colors entries at 2i and 2i+1, so spiky, in row 1, gets the entries
            // at 2 and 3.
            template.Colors = new[] {Skin(Colors[i * 2]), Skin(Colors[i * 2 + 1])};
            templates.Add(template);
        }

        skinManager.PlayerSkinPack.CharacterTemplates = templates.ToArray();
        // Each trail id names both its prefab and its config asset, and the flag is stored as
        // Paint.
        skinManager.TrailsConfigs = new[] {TrailConfig("trail_default", true), TrailConfig("trail_fire", false), TrailConfig("trail_stars", true)};

        var playerManager = gameManager.PlayerManager;
        // Next the player manager gets the bot name pack, the fallback reward icon, and the
        // configs for currencies, items, ultimates, effects and customization tabs.
        playerManager.BotNamesPack = Asset<BotNamesPack>("BotNames");
        playerManager.UnknownRewardIcon = Sprite("unknown_reward");
        playerManager.CurrencyConfigs = new List<CurrencyConfig>
        {
            new CurrencyConfig {Type = CurrencyType.Coins, Code = "CN", DisplayName = "Coins", Icon = Sprite("coins")},
            new CurrencyConfig {Type = CurrencyType.BoxPoints, Code = "BP", DisplayName = "Box points", Icon = Sprite("box_points")},
        };
        playerManager.ItemResourceConfigs = new List<ItemResourceConfig>();
        // Each item type gets its display name here and an icon sprite named after the enum value,
        // such as "RareBox".
        foreach (var (type, name) in new[]
                 {
                     (InventoryItemType.CommonBox, "Common box"), (InventoryItemType.EnhancedBox, "Enhanced box"), (InventoryItemType.RareBox, "Rare box"),
                     (InventoryItemType.Character, "Character"), (InventoryItemType.Skin, "Skin"), (InventoryItemType.AnimationWin, "Victory dance"),
                     (InventoryItemType.AnimationMove, "Jump move"), (InventoryItemType.Trail, "Trail"), (InventoryItemType.Hat, "Hat"),
                 })
        {
            playerManager.ItemResourceConfigs.Add(new ItemResourceConfig {ItemType = type, CustomName = name, ItemIcon = Sprite(type.ToString())});
        }

        // One ultimate for each character row, matching the UltimateType that each row gives its
        // template.
        playerManager.UltimateConfigs = new List<UltimateData>
        {
            new UltimateData {Type = UltimateType.Gravity, Name = "Heavy fall", Description = "Falls twice as fast and breaks nothing.", Icon = Sprite("ult_gravity")},
            new UltimateData {Type = UltimateType.Ghost, Name = "Ghost", Description = "Passes through every floor.", Icon = Sprite("ult_ghost")},
            new UltimateData {Type = UltimateType.Torpedo, Name = "Torpedo", Description = "Breaks through floors.", Icon = Sprite("ult_torpedo")},
        };
        playerManager.EffectConfigs = new List<EffectConfig>
        {
            new EffectConfig(EffectType.Rocket, 0), new EffectConfig(EffectType.Portal, 0.5f), new EffectConfig(EffectType.Glue, 0.8f),
            new EffectConfig(EffectType.Gravity, 3), new EffectConfig(EffectType.Ghost, 2), new EffectConfig(EffectType.Torpedo, 2),
        };
        playerManager.CustomizationConfigs = new List<CustomizationConfig>
        {
            new CustomizationConfig {Type = CustomizationSlotType.Skin, DisplayName = "Skin", Icon = Sprite("tab_skin")},
            new CustomizationConfig {Type = CustomizationSlotType.Accessory, DisplayName = "Hat", Icon = Sprite("tab_hat")},
            new CustomizationConfig {Type = CustomizationSlotType.Trail, DisplayName = "Trail", Icon = Sprite("tab_trail")},
            new CustomizationConfig {Type = CustomizationSlotType.JumpAnim, DisplayName = "Jump", Icon = Sprite("tab_jump")},
            new CustomizationConfig {Type = CustomizationSlotType.WinAnim, DisplayName = "Victory", Icon = Sprite("tab_win")},
        };

        var audio = gameManager.AudioManager;
        // Sound receives the audio manager's transform along with each name.
        var sounds = audio.transform;
        audio.MenuTheme = Sound("MenuTheme", sounds);
        audio.GameplayTheme = Sound("GameplayTheme", sounds);
        audio.LandingNormal = Sound("LandingNormal", sounds);
        audio.LandingGlue = Sound("LandingGlue", sounds);
        audio.LandingBreak = Sound("LandingBreak", sounds);
        audio.Portal = Sound("Portal", sounds);
        audio.RocketMode = Sound("RocketMode", sounds);
        audio.UltimateReady = Sound("UltimateReady", sounds);
        audio.UltimateActivation = Sound("UltimateActivation", sounds);
        audio.CoinGet = Sound("CoinGet", sounds);
        audio.Finish = Sound("Finish", sounds);
        audio.Tap = Sound("Tap", sounds);
        audio.ResultCoin = Sound("ResultCoin", sounds);
        audio.BoxProgress = Sound("BoxProgress", sounds);
        audio.BoxGet = Sound("BoxGet", sounds);
        audio.BoxUnlock = Sound("BoxUnlock", sounds);
        audio.BoxOpen = Sound("BoxOpen", sounds);
        audio.TimerTick = Sound("TimerTick", sounds);
    }

    private static PlayerCharacterTemplate.SkinColor Skin(Color color)
    {
        // The trail sides take the character colour, while the inner trail is always white.
        return new PlayerCharacterTemplate.SkinColor {TextureColor = color, TrailSidesGradient = Gradient(color), TrailInnerGradient = Gradient(Color.white)};
    }

    private static TrailData TrailConfig(string id, bool paint)
    {
        // The prefab gets a Trail with two trail renderers as children, Sides and Inner. The
        // config asset with the same id is then pointed at that Trail.
        var trail = Prefab(id).AddComponent<Trail>();
        trail.TrailSides = Add<TrailRenderer>("Sides", trail.transform);
        trail.TrailInner = Add<TrailRenderer>("Inner", trail.transform);
        var config = Asset<TrailData>(id);
        config.PlayFabId = id;
        config.Paint = paint;
        config.Prefab = trail;
        return config;
    }

    private static GameObject Prefab(string name)
    {
        // Qualified with Engine because a bare Prefab call here would resolve back to this method.
        return Engine.Prefab(name);
    }

    /// <summary>
    /// A ball: its controller, the body with head, arrow, tail, trail holder and each character's
    /// accessories, the nickname and the effect views.
    /// </summary>
    public static PlayerController Ball(GameObject root)
    {
        // The controller and the animation controller reference each other, and the body is later
        // given the same animation controller.
        var player = root.AddComponent<PlayerController>();
        var animation = root.AddComponent<PlayerAnimationController>();
        animation.PlayerController = player;
        player.AnimationController = animation;

        var body = Add<PlayerBody>("Body", root.transform);
        player.Body = body;
        body.AnimationController = animation;
        // The skinned renderer and the animator sit on the Body object itself, while the hands,
        // head and arrow are child objects.
        body.Body = body.gameObject.AddComponent<SkinnedMeshRenderer>();
        body.Animator = body.gameObject.AddComponent<Animator>();
        body.AdditionalMeshes = new Renderer[] {Add<MeshRenderer>("Hands", body.transform)};
        body.HeadMesh = Add<MeshRenderer>("Head", body.transform);
        body.HeadMeshFilter = body.HeadMesh.gameObject.AddComponent<MeshFilter>();
        body.ArrowMesh = Add<MeshRenderer>("Arrow", body.transform);
        body.ArrowMesh.sharedMaterial = Material("arrow", Color.white);
        body.Tail = Node("Tail", body.transform);
        // The trail holder hangs from the root rather than the body, so changes to the body's
        // local rotation do not move it.
        body.TrailHolder = Node("TrailHolder", root.transform).transform;
        // Sized by the character rows, so every PlayerSkinCharacter value has an accessory list
        // for HaveAccessory to check.
        body.Characters = new PlayerBody.PlayerCharacterAccessories[Characters.Length];
        for (var c = 0; c < Characters.Length; c++)
        {
            // One holder per character row, indexed like PlayerBody.Characters, each holding
            // AccessorySlots objects.
            var holder = Node("Accessories_" + c, body.transform, false);
            var accessories = new GameObject[AccessorySlots];
            for (var i = 0; i < AccessorySlots; i++)
            {
                // Slot 0 is the "none" object, such as NoAccessory_1; the others are named
                // Accessory_1_1 up to Accessory_1_10.
                accessories[i] = Node(i == 0 ? "NoAccessory_" + c : "Accessory_" + c + "_" + i, holder.transform, false);
            }

            body.Characters[c] = new PlayerBody.PlayerCharacterAccessories {CharacterAccessories = accessories};
        }

        player.NicknameObj = Add<InGameHeroName>("Nickname", root.transform);
        player.NicknameObj.Text = player.NicknameObj.gameObject.AddComponent<UnityEngine.UI.Text>();
        // These are the effect objects that PlayerController's start and stop methods toggle;
        // landing uses a particle system that OnLanding plays.
        player.RocketFx = Node("RocketFx", root.transform, false);
        player.TorpedoFx = Node("TorpedoFx", root.transform, false);
        player.GlueFx = Node("GlueFx", root.transform, false);
        player.GhostFx = Node("GhostFx", root.transform, false);
        player.GravityFx = Node("GravityFx", root.transform, false);
        player.LandingFx = Add<ParticleSystem>("LandingFx", root.transform);
        return player;
    }
}
