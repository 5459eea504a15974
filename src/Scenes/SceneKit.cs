/*
 * Helpers for the scene code: objects, UI elements and blank named placeholders for the art
 * (sprites, materials, meshes, fonts, sounds).
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Each factory builds a new object on every call and caches nothing, so two calls with one name
/// give two distinct objects.
/// </summary>
public static class SceneKit
{
    public static GameObject Node(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name, parent);
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        return Node(name, parent, active).AddComponent<T>();
    }

    public static Text Label(string name, Transform parent, string text = "", bool active = true)
    {
        var label = Add<Text>(name, parent, active);
        label.text = text;
        return label;
    }

    public static Image Image(string name, Transform parent)
    {
        var image = Add<Image>(name, parent);
        // The sprite is a blank placeholder named after the image, so an image and its sprite
        // share one name.
        image.sprite = Sprite(name);
        return image;
    }

    public static Button Button(string name, Transform parent, params UnityAction[] onClick)
    {
        var button = Add<Button>(name, parent);
        // Listeners are added in argument order, and the button calls them in that order; with no
        // actions given, the button gets no listener.
        foreach (var action in onClick)
        {
            button.onClick.AddListener(action);
        }

        return button;
    }

    /// <summary>
    /// Wraps one label in a one-element array, the shape TextSetter.Texts takes.
    /// </summary>
    public static Text[] Texts(Text text)
    {
        return new[] {text};
    }

    public static Sprite Sprite(string name)
    {
        return new Sprite {name = name};
    }

    public static Material Material(string name, Color color)
    {
        return new Material {name = name, color = color};
    }

    public static Mesh Mesh(string name)
    {
        return new Mesh {name = name};
    }

    public static Font Font(string name)
    {
        return new Font {name = name};
    }

    public static Gradient Gradient(Color color)
    {
        // The second colour keeps the first one's r, g and b at alpha 0, so red (1,0,0,1) fades to
        // (1,0,0,0).
        return new Gradient {colors = new[] {color, new Color(color.r, color.g, color.b, 0)}};
    }

    public static AudioSource Sound(string name, Transform parent)
    {
        return Add<AudioSource>(name, parent);
    }

    public static T Asset<T>(string name) where T : ScriptableObject, new()
    {
        // ScriptableObjects are made through CreateInstance, as Unity requires, not with the new()
        // that the constraint also allows.
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }
}
