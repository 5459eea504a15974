/*
 * Connects character templates from a skin pack to players' visible bodies. Init builds lookups by
 * character enum and by PlayFab id, and must run before those lookups are used. Dictionary.Add
 * throws on a duplicate key. UpdateBodySkin applies a PlayerSkin to a PlayerBody: material,
 * colour, head mesh, animations, a fresh trail tinted from the skin colour, tail visibility and
 * one visible accessory. GetRandomSkin builds random skins, and the next/previous methods walk the
 * template array in a loop.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class SkinManager : MonoBehaviour {
    public PlayerSkinPack PlayerSkinPack;
    public TrailData[] TrailsConfigs;

    private readonly Dictionary<PlayerSkinCharacter, PlayerCharacterTemplate> _characterTypeToData = new Dictionary<PlayerSkinCharacter, PlayerCharacterTemplate>();
    private readonly Dictionary<string, PlayerCharacterTemplate> _playfabIdToCharacter = new Dictionary<string, PlayerCharacterTemplate>();
    // Its own generator: bots made in one frame differ, and the seeded global one stays untouched.
    private static readonly System.Random _random = new System.Random();

    public void Init() {
        foreach (var template in PlayerSkinPack.CharacterTemplates) {
            _characterTypeToData.Add(template.Character, template);
            _playfabIdToCharacter.Add(template.PlayFabId, template);
        }
    }

    /// <summary>
    /// Picks evenly among templates of the given rarity. If none match, Next(0, 0) returns 0 and
    /// indexing the empty list throws.
    /// </summary>
    public PlayerSkin GetRandomSkin(PlayerSkinRarity rarity) {
        var allCharacters = new List<PlayerCharacterTemplate>();
        foreach (var playerCharacterTemplate in PlayerSkinPack.CharacterTemplates) {
            if (playerCharacterTemplate.Rarity == rarity) {
                allCharacters.Add(playerCharacterTemplate);
            }
        }
        var chosenTemplate = allCharacters[_random.Next(0, allCharacters.Count)];

        // The texture is random among all of the template's skins. Colour is random only when the
        // template has colours. Accessory and trail stay at index 0, and the animations use fixed
        // defaults.
        var chosenTexture = _random.Next(0, chosenTemplate.Skins.Length);
        var chosenTrail = 0;
        var chosenAccessory = 0;
        var chosenColor = 0;
        if (chosenTemplate.Colors.Length > 0) {
            chosenColor = _random.Next(0, chosenTemplate.Colors.Length);
        }

        var chosenIdleAnimation = IdleAnimation.Idle;
        var chosenJumpAnimation = JumpAnimation.Jump;
        var chosenWinAnimation = WinAnimation.W_Jumps;
        
        return new PlayerSkin(chosenTemplate, chosenTexture, chosenColor, chosenAccessory, chosenTrail, chosenIdleAnimation, chosenJumpAnimation, chosenWinAnimation);
    }

    /// <summary>
    /// Both lookups use the dictionary indexer, so an id missing since Init throws
    /// KeyNotFoundException.
    /// </summary>
    public PlayerCharacterTemplate GetCharacterSkin(PlayerSkinCharacter character) {
        return _characterTypeToData[character];
    }

    public PlayerCharacterTemplate GetCharacterSkinByPlayFabId(string characterId) {
        return _playfabIdToCharacter[characterId];
    }
    
    public PlayerBody UpdateBodySkin(PlayerBody skinnedBody, PlayerSkin playerSkin) {
        var playerCharacterTemplate = playerSkin.Template;
        
        // A texture index past the end is reset to 0 on the skin itself, so the correction stays
        // for later calls.
        if (playerCharacterTemplate.Skins.Length-1 < playerSkin.TextureIndex) {
            Debug.LogWarning("Skin "+playerCharacterTemplate.Character+" has no texture with index "+playerSkin.TextureIndex);
            playerSkin.TextureIndex = 0;
        }
        var skinMaterial = playerCharacterTemplate.Skins[playerSkin.TextureIndex].Material;
        Color defaultColor;
        // Colour comes from the template's colour list by ColorIndex. A template with no colours
        // keeps the material's own colour.
        if (playerCharacterTemplate.Colors.Length > 0) {
            var skinColor = playerCharacterTemplate.GetColorByIndex(playerSkin.ColorIndex);
            defaultColor = skinColor.TextureColor;
        }
        else {
            Debug.LogWarning("Skin "+playerCharacterTemplate.Character+" has no colors");
            defaultColor = skinMaterial.color;  // set default material color if no color exists
        }
        
        // The material goes on before the colours. Assigning a renderer's material replaces its
        // instance, so colours set earlier would be lost.
        ApplyMaterialToBody(skinnedBody, skinMaterial);
        skinnedBody.Body.material.color = defaultColor;
        foreach (var meshRenderer in skinnedBody.AdditionalMeshes) {
            meshRenderer.material.color = defaultColor;
        }

        skinnedBody.HeadMeshFilter.mesh = playerCharacterTemplate.Mesh;
        skinnedBody.HeadMesh.material.color = defaultColor;
        skinnedBody.ArrowMesh.material.color = defaultColor;
        skinnedBody.AnimationController.Setup(playerSkin);

        // Each call replaces the trail using the skin's trail index and colour.
        SetupTrail(playerCharacterTemplate, playerSkin.ColorIndex, skinnedBody, playerSkin.TrailIndex);
        
        //tail active flag
        if (skinnedBody.Tail) {
            skinnedBody.Tail.SetActive(playerCharacterTemplate.ShowTail);
        }
        // The character enum's integer value indexes skinnedBody.Characters, so that array has to
        // follow the enum order.
        SetActiveAccessory(skinnedBody, (int) playerSkin.Template.Character, playerSkin.AccessoryIndex);

        return skinnedBody;
    }

    /// <summary>
    /// The existing trail object is destroyed before a new one is made from the TrailsConfigs
    /// entry. Repeated calls therefore do not stack trails under TrailHolder.
    /// </summary>
    private void SetupTrail(PlayerCharacterTemplate characterTemplate, int colorIndex, PlayerBody skinnedBody, int trailIndex) {
        if (skinnedBody.Trail != null) {
            Destroy(skinnedBody.Trail.gameObject);
        }
        var trailData = FindTrailConfigByIndex(trailIndex);
        skinnedBody.Trail = InstantiateTrail(trailData, skinnedBody.TrailHolder);
        PaintTrail(skinnedBody.Trail, trailData, characterTemplate, colorIndex);
    }
    
    /// <summary>
    /// Only trails whose config has Paint set are recoloured. Without template colours, the trail
    /// gets its own gradients back and looks the same.
    /// </summary>
    public void PaintTrail(Trail trail, TrailData trailConfig, PlayerCharacterTemplate characterTemplate, int colorIndex) {
        if (trailConfig.Paint) {
            Gradient trailSidesGradient;
            Gradient trailInnerGradient;
            if (characterTemplate.Colors.Length > 0) {
                var skinColor = characterTemplate.GetColorByIndex(colorIndex);
                trailSidesGradient = skinColor.TrailSidesGradient;
                trailInnerGradient = skinColor.TrailInnerGradient;
            }
            else {
                Debug.LogWarning("Skin "+characterTemplate.Character+" has no colors");
                trailSidesGradient = trail.TrailSides.colorGradient;
                trailInnerGradient = trail.TrailInner.colorGradient;
            }
            
            trail.TrailSides.colorGradient = trailSidesGradient;
            trail.TrailInner.colorGradient = trailInnerGradient;
        }
    }
    
    /// <summary>
    /// Indexes TrailsConfigs directly, so an index outside the array throws.
    /// </summary>
    public TrailData FindTrailConfigByIndex(int trailIndex) {
        return TrailsConfigs[trailIndex];
    }
    
    public Trail InstantiateTrail(TrailData trailConfig, Transform parent) {
        return Instantiate(trailConfig.Prefab, parent);
    }
    
    public Trail InstantiateTrailByIndex(int trailIndex, Transform parent) {
        var trailConfig = FindTrailConfigByIndex(trailIndex);
        return Instantiate(trailConfig.Prefab, parent);
    }

    public void ApplyMaterialToBody(PlayerBody skinnedBody, Material skinMaterial) {
        skinnedBody.Body.material = skinMaterial;
        foreach (var meshRenderer in skinnedBody.AdditionalMeshes) {
            meshRenderer.material = skinMaterial;
        }
        skinnedBody.HeadMesh.material = skinMaterial;
    }

    /// <summary>
    /// First hides every character's accessories and their parent object, so a previous choice
    /// never stays visible. Index 0 is read for each character, so each needs at least one
    /// accessory.
    /// </summary>
    private void SetActiveAccessory(PlayerBody skinnedBody, int characterIndex, int accessoryIndex) {
        foreach (var playerCharacter in skinnedBody.Characters) {
            var characterAccessories = playerCharacter.CharacterAccessories;
            characterAccessories[0].transform.parent.gameObject.SetActive(false);
            for (int j = 0; j < characterAccessories.Length; j++) {
                characterAccessories[j].SetActive(false);
            }
        }

        // The chosen accessory and its parent are shown only when HaveAccessory accepts the pair.
        // Otherwise the body ends with no accessory.
        if (skinnedBody.HaveAccessory(characterIndex, accessoryIndex)) {
            var accessory = skinnedBody.Characters[characterIndex].CharacterAccessories[accessoryIndex];
            accessory.transform.parent.gameObject.SetActive(true);
            accessory.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the template after the one with the same Character. After the last one, or when none
    /// matches, it wraps to the first.
    /// </summary>
    public PlayerCharacterTemplate GetNextCharacter(PlayerCharacterTemplate character) {
        bool isNext = false;
        for (var i = 0; i < PlayerSkinPack.CharacterTemplates.Length; i++) {
            var playerCharacterTemplate = PlayerSkinPack.CharacterTemplates[i];
            if (isNext) {
                return playerCharacterTemplate;
            }
            if (playerCharacterTemplate.Character == character.Character) {
                isNext = true;
            }
        }
        return PlayerSkinPack.CharacterTemplates.First();
    }
    
    /// <summary>
    /// Mirrors GetNextCharacter by walking backwards. Before the first one, or when none matches,
    /// it wraps to the last.
    /// </summary>
    public PlayerCharacterTemplate GetPreviousCharacter(PlayerCharacterTemplate character) {
        bool isNext = false;
        for (var i = PlayerSkinPack.CharacterTemplates.Length-1; i >= 0; i--) {
            var playerCharacterTemplate = PlayerSkinPack.CharacterTemplates[i];
            if (isNext) {
                return playerCharacterTemplate;
            }
            if (playerCharacterTemplate.Character == character.Character) {
                isNext = true;
            }
        }
        return PlayerSkinPack.CharacterTemplates.Last();
    }
}
