/*
 * Setup clears the clip cache, then builds the shared assets in order: the SceneCollection, the
 * mixer, the look-action reference, the runner controller and the networked player prefab. It
 * registers that prefab with Photon, builds the menu popups and the trap prefabs, and last
 * registers three scenes, each with its builder callback. The static helpers make blank
 * placeholder art (silent clips cached by name, Standard-shader materials, small textures and
 * sprites) and the GameObjects and UI pieces that the scene builders put together. Button wires a
 * UIButton's slide and bold visuals and a click sound through PointerEvents, which turns pointer
 * enter and exit into UnityEvents.
 */
using System.Collections.Generic;
using System.Reflection;
using Deathrun;
using Deathrun.Data;
using Deathrun.UI;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The editor's assets: blank placeholder art, the SceneCollection, the mixer, the prefabs and the
// scenes, with the small helpers that the scene builders share.
public static class Assets
{
    /// <summary>
    /// Public fields that Setup assigns; they stay null until Setup has run.
    /// </summary>
    public static SceneCollection Scenes;
    public static AudioMixer Mixer;
    public static GameObject NetworkPlayer;
    public static RuntimeAnimatorController RunnerController;
    public static InputActionReference MouseLook;

    /// <summary>
    /// Keyed by clip name only, so a second request for a name returns the first clip even if it
    /// asks for another length.
    /// </summary>
    private static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

    public static void Setup()
    {
        // Cleared first so that a repeated Setup makes new clips instead of returning ones made by
        // an earlier run.
        Clips.Clear();
        Scenes = EngineHost.Asset(() =>
        {
            var scenes = ScriptableObject.CreateInstance<SceneCollection>();
            // Path turns "ShowcaseScene" into "Assets/Scenes/ShowcaseScene.unity", the same path
            // registered with EngineHost below, so the collection and the registered builders name
            // the same scenes.
            scenes.startupScene = new SceneReference { ScenePath = Path("ShowcaseScene") };
            scenes.lobbyScene = new SceneReference { ScenePath = Path("LobbyShip") };
            scenes.levels = new List<SceneReference> { new SceneReference { ScenePath = Path("Level1") } };
            return scenes;
        });
        Mixer = new AudioMixer("Master", "Music", "SFX");
        // The editor's reference to the look action: MouseLook of the one PlayerControls, which the
        // input manager makes as the menu scene loads.
        MouseLook = ScriptableObject.CreateInstance<InputActionReference>();
        // Runs on every scene load and points MouseLook at the current PlayerControls' action each
        // time; it dereferences GameManager.Instance and its input manager without a null check.
        SceneManager.sceneLoaded += (scene, mode) => MouseLook.Set(GameManager.Instance.InputManager.PlayerControls.PlayerMovement.MouseLook);
        RunnerController = PlayerPrefab.Controller();
        NetworkPlayer = EngineHost.Asset(PlayerPrefab.Build);
        // Keyed by the prefab's own name, so any lookup by that name must use NetworkPlayer.name.
        PhotonHost.RegisterPrefab(NetworkPlayer.name, NetworkPlayer);
        MenuScene.Popups();
        TrapPrefabs.Build();
        // Each registration pairs a name, its Path and the builder to call; these three paths
        // match the ones stored in the SceneCollection above.
        EngineHost.RegisterScene("ShowcaseScene", Path("ShowcaseScene"), MenuScene.Build);
        EngineHost.RegisterScene("LobbyShip", Path("LobbyShip"), LobbyScene.Build);
        EngineHost.RegisterScene("Level1", Path("Level1"), LevelScene.Build);
    }

    private static string Path(string scene)
    {
        // For example, "Level1" becomes "Assets/Scenes/Level1.unity".
        return "Assets/Scenes/" + scene + ".unity";
    }

    public static AudioClip Clip(string name, float seconds = 1f)
    {
        if (!Clips.TryGetValue(name, out var clip))
        {
            // One channel at 44100 Hz with no sample data written; the cast truncates, so 1.5
            // seconds gives 66150 samples.
            clip = AudioClip.Create(name, (int) (seconds * 44100), 1, 44100, false);
            Clips[name] = clip;
        }

        return clip;
    }

    public static Material Material(string name)
    {
        // Not cached: each call returns a new material, even for a name used before.
        return new Material(Shader.Find("Standard")) { name = name };
    }

    public static Texture2D Texture(string name, int w = 4, int h = 4)
    {
        return new Texture2D(w, h) { name = name };
    }

    public static Sprite Sprite(string name)
    {
        var texture = Texture(name);
        // The rect covers the whole default 4x4 texture, (0, 0, 4, 4), and the pivot is its
        // centre.
        var sprite = UnityEngine.Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    // Scene building helpers.

    public static GameObject Go(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        // Unity's bool conversion, so a destroyed parent counts as no parent and the object stays
        // at the scene root.
        if (parent)
        {
            // Passing false keeps the local transform, so the x, y and z set next are relative to
            // the parent.
            go.transform.SetParent(parent.transform, false);
        }

        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    public static GameObject Ui(string name, GameObject parent = null)
    {
        // The RectTransform is given at creation, so UI components added afterwards already have
        // one.
        var go = new GameObject(name, typeof(RectTransform));
        if (parent)
        {
            go.transform.SetParent(parent.transform, false);
        }

        return go;
    }

    // The component of that type, added if the object has none yet (RequireComponent may have added it).
    public static T Get<T>(this GameObject go) where T : Component
    {
        var component = go.GetComponent<T>();
        // Unity's bool conversion also treats a destroyed component as missing.
        return component ? component : go.AddComponent<T>();
    }

    // A private serialized field, as the inspector sets it.
    public static void SetField(this Component component, string field, object value)
    {
        // GetField looks only at the runtime type's own private instance fields, so a misspelt
        // name or a private field declared on a base class returns null, and SetValue then throws.
        component.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(component, value);
    }

    public static TMP_Text Text(GameObject parent, string name, string text = "")
    {
        var label = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    public static AudioSource Sound(GameObject go, string clip, bool loop = false)
    {
        // Each call adds another AudioSource; clips come from the name cache, so sources that use
        // one name share a clip.
        var source = go.AddComponent<AudioSource>();
        source.clip = Clip(clip);
        source.loop = loop;
        return source;
    }

    // A menu button as the project's prefab has it: image, button, hover visuals (UIButton with
    // background and bold label, wired to the pointer events) and a click sound.
    public static Button Button(GameObject parent, string name, string label, UnityAction click)
    {
        var go = Ui(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<UnityEngine.UI.Button>();
        var visuals = go.AddComponent<UIButton>();
        visuals.background = Ui(name + "Background", go).AddComponent<Image>();
        // The background is placed at backgroundStartPosition (-200 on x) right away, so its first
        // position matches the value UIButton holds.
        visuals.backgroundStartPosition = -200;
        visuals.background.rectTransform.localPosition = new Vector3(visuals.backgroundStartPosition, 0, 0);
        visuals.buttonText = Text(go, name + "Text", label);
        var sound = go.AddComponent<Deathrun.Audio.PlaySFX>();
        sound.effectName = "click1";
        // UnityEvent listeners run in the order they were added, so the click sound starts before
        // the caller's action runs.
        button.onClick.AddListener(sound.Play);
        button.onClick.AddListener(click);
        var hover = go.AddComponent<PointerEvents>();
        // enterSound is a UnityEvent<string>, so SlideIn receives the hoverSound name on each
        // enter.
        hover.enterSound.AddListener(visuals.SlideIn);
        hover.enter.AddListener(visuals.BoldIn);
        hover.exit.AddListener(visuals.SlideOut);
        hover.exit.AddListener(visuals.BoldOut);
        return button;
    }
}

// The editor's event trigger as the buttons use it: pointer enter (with the hover sound's name) and exit.
public class PointerEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string hoverSound = "hover1";
    public UnityEvent<string> enterSound = new UnityEvent<string>();
    public UnityEvent enter = new UnityEvent();
    public UnityEvent exit = new UnityEvent();

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The sound listeners run before the plain enter listeners.
        enterSound.Invoke(hoverSound);
        enter.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        exit.Invoke();
    }
}
