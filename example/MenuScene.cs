/*
 * Builds the menu scene at runtime and the two popup prefabs that its console uses. Popups must
 * run before Build: Build copies OneLinePopup and TwoLinePopup into the console, and both are set
 * only in Popups, so in the other order the console gets null. Build creates a GameManager with
 * network, input, pause menu and console objects under it, an audio manager with named clips, the
 * cursor, camera and music. It then builds the main menu through MainMenu and a rotating showcase
 * with a ragdoll.
 */
using System;
using System.Collections.Generic;
using Deathrun;
using Deathrun.Animations.Trailer;
using Deathrun.Audio;
using Deathrun.Network;
using Deathrun.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The menu scene "ShowcaseScene": the GameManager with the parts that live across scenes, the
// audio manager, the cursor, the main menu and the showcase props.
public static class MenuScene
{
    /// <summary>
    /// Set only by Popups and read by Build.
    /// </summary>
    public static GameObject OneLinePopup;
    public static GameObject TwoLinePopup;

    // The notification popups (one line, two lines), prefabs of the console.
    public static void Popups()
    {
        OneLinePopup = EngineHost.Asset(() => Popup("PopupOneLine"));
        TwoLinePopup = EngineHost.Asset(() => Popup("PopupTwoLine"));
    }

    private static GameObject Popup(string name)
    {
        var go = Assets.Ui(name);
        var popup = go.AddComponent<UIPopup>();
        popup.message = Assets.Text(go, "PopupMessage");
        popup.time = Assets.Text(go, "PopupTime");
        var close = Assets.Ui("PopupClose", go);
        close.AddComponent<Image>();
        // The close button calls ClosePopup on the popup on its own root.
        close.AddComponent<Button>().onClick.AddListener(popup.ClosePopup);
        return go;
    }

    public static void Build()
    {
        var game = Assets.Go("GameManager");
        var gameManager = game.AddComponent<GameManager>();
        gameManager.sceneCollection = Assets.Scenes;
        // NetworkManager is a child of the GameManager object and gets the networked player
        // prefab.
        var network = Assets.Go("NetworkManager", game).AddComponent<NetworkManager>();
        network.networkPlayerPrefab = Assets.NetworkPlayer;
        // The pause menu and the console live on the input manager's object: a second copy of this
        // scene's managers removes them together with its input manager.
        var input = Assets.Go("InputManager", game);
        input.AddComponent<InputManager>();
        PauseMenu(input);
        var console = Assets.Ui("Console", input).AddComponent<UIConsole>();
        console.oneLinePopup = OneLinePopup;
        console.twoLinePopup = TwoLinePopup;

        var audio = Assets.Go("AudioManager");
        // This first source becomes the transition source. The loop source is set to loop, and the
        // effect source is left as added.
        var transition = audio.AddComponent<AudioSource>();
        var audioManager = audio.AddComponent<AudioManager>();
        audioManager.transitionAudioSource = transition;
        audioManager.loopAudioSource = audio.AddComponent<AudioSource>();
        audioManager.loopAudioSource.loop = true;
        audioManager.effectAudioSource = audio.AddComponent<AudioSource>();
        audioManager.audioMixer = Assets.Mixer;
        // These names include the music that PlayIntroLoop and PlayLoop request in the three
        // scenes: menuIntro and menuLoop here, lobbyLoop in the lobby, levelIntro and levelLoop in
        // the level. Renaming a clip means changing both places.
        foreach (var name in new[] { "click1", "click2", "click3", "hover1", "hover3", "placeTrap", "removeTrap", "debug", "menuIntro", "menuLoop", "lobbyLoop", "levelIntro", "levelLoop" })
        {
            var entry = new AudioManager.NamedAudio { clipName = name };
            // The second argument depends on the suffix: a name ending in Loop gets 30, one ending
            // in Intro gets 5, and any other gets 0.5. For example, lobbyLoop gets 30, menuIntro 5
            // and click1 0.5.
            entry.clips = new List<AudioClip> { Assets.Clip(name, name.EndsWith("Loop") ? 30 : name.EndsWith("Intro") ? 5 : 0.5f) };
            // Each entry is stored under the same name it is requested by, with a single clip.
            audioManager.audioClips.Add(entry);
        }

        var cursor = Assets.Go("CursorController").AddComponent<CursorController>();
        cursor.cursorIdle = Assets.Texture("cursorIdle", 32, 32);
        cursor.cursorActive = Assets.Texture("cursorActive", 32, 32);

        var camera = Assets.Go("Main Camera", null, 0, 2, -8);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        var music = Assets.Go("Music").AddComponent<PlayIntroLoop>();
        music.introSound = "menuIntro";
        music.loopSound = "menuLoop";
        music.playOnAwake = true;

        MainMenu();

        var showcase = Assets.Go("Showcase", null, 0, 1, 0);
        // Everything under the showcase turns with it at rotationSpeed 30.
        showcase.AddComponent<Rotate>().rotationSpeed = 30;
        var face = Assets.Go("TrailerRunner", showcase).AddComponent<SkinnedMeshRenderer>();
        face.sharedMaterials = new[] { Assets.Material("RunnerBody"), Assets.Material("RunnerFace") };
        var signal = face.gameObject.AddComponent<BlueSignalReceiver>();
        signal.faceRenderer = face;
        // The receiver swaps the face material between these two textures on the renderer it is
        // given.
        signal.goodTex = Assets.Texture("FaceHappy");
        signal.badTex = Assets.Texture("FaceOhno");
        Assets.Go("ShowcaseFloor", null, 0, -0.5f, 0).AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        // The default BoxCollider is 1 unit on each side, so at y 0.5 the ragdoll rests on the
        // showcase floor, whose top is at y 0.
        var ragdoll = Assets.Go("Ragdoll", null, 3, 0.5f, 0);
        ragdoll.AddComponent<BoxCollider>();
        ragdoll.AddComponent<Rigidbody>();
        var thruster = ragdoll.AddComponent<RagdollThruster>();
        thruster.SetField("power", 10f);
        // The impact point is a child of the ragdoll at its origin, and the power is set to 10.
        thruster.SetField("impactPoint", Assets.Go("ImpactPoint", ragdoll).transform);
    }

    private static void MainMenu()
    {
        var root = Assets.Ui("MainMenu");
        var mainMenu = root.AddComponent<UIMainMenu>();

        var connection = Assets.Ui("Connection", root);
        mainMenu.connection = connection.AddComponent<CanvasGroup>();
        mainMenu.connectionText = Assets.Text(connection, "ConnectionText");
        // The retry button's label is empty, and it calls RetryConnection.
        mainMenu.retryButton = Assets.Button(connection, "Retry", "", mainMenu.RetryConnection).gameObject;

        var menu = Assets.Ui("Menu", root);
        mainMenu.menu = menu.AddComponent<CanvasGroup>();
        var switcher = menu.AddComponent<UIPublicPrivateSwitcher>();
        switcher.background = Assets.Ui("SwitchBackground", menu).AddComponent<Image>();
        switcher.backgroundPositionPublic = -100;
        switcher.backgroundPositionPrivate = 100;
        // The switch background moves between -100 for public and 100 for private.
        switcher.backgroundDuration = 0.3f;
        // Both buttons call one switcher method with opposite arguments, and their text components
        // are kept so the switcher can reach them.
        switcher.publicButtonText = Assets.Button(menu, "Public", "", () => switcher.SetPublicStatus(true)).GetComponent<UIButton>().buttonText;
        switcher.privateButtonText = Assets.Button(menu, "Private", "", () => switcher.SetPublicStatus(false)).GetComponent<UIButton>().buttonText;

        switcher.publicCon = Assets.Ui("PublicPanel", menu);
        Assets.Button(switcher.publicCon, "QuickPlay", "", mainMenu.JoinRandom);

        switcher.privateCon = Assets.Ui("PrivatePanel", menu);
        var code = Assets.Ui("Code", switcher.privateCon);
        var field = code.AddComponent<TMP_InputField>();
        // The lambdas capture the input field, so CreateRoom and JoinRoom get the field itself
        // when the button is clicked.
        Assets.Button(switcher.privateCon, "Create", "", () => mainMenu.CreateRoom(field));
        var join = Assets.Button(switcher.privateCon, "Join", "", () => mainMenu.JoinRoom(field));
        // Join starts disabled. UIInputCheck on the code field holds it as its submit button.
        join.interactable = false;
        code.AddComponent<UIInputCheck>().submitButton = join;
    }

    private static void PauseMenu(GameObject parent)
    {
        var root = Assets.Ui("PauseMenu", parent);
        var manager = root.AddComponent<MenuManager>();
        // The hamburger button opens the menu; the panels below sit in menuContainer.
        manager.hamburger = Assets.Button(root, "Hamburger", "", manager.OpenMenu).gameObject;
        manager.menuContainer = Assets.Ui("MenuContainer", root);

        manager.mainMenu = Assets.Ui("MainPanel", manager.menuContainer);
        var options = manager.mainMenu.AddComponent<UIOptionsMenu>();
        options.menuManager = manager;
        Assets.Button(manager.mainMenu, "Resume", "", manager.CloseCompletely);
        Assets.Button(manager.mainMenu, "Settings", "", options.Settings);
        Assets.Button(manager.mainMenu, "Credits", "", options.Credits);
        Assets.Button(manager.mainMenu, "HowToPlay", "", options.HowToPlay);
        // Leave and Exit are kept as objects on the options menu, unlike the other four buttons.
        options.mainmenu = Assets.Button(manager.mainMenu, "Leave", "", options.LeaveRoom).gameObject;
        options.exit = Assets.Button(manager.mainMenu, "Exit", "", options.EndGame).gameObject;

        manager.settingsMenu = Assets.Ui("SettingsPanel", manager.menuContainer);
        var settings = manager.settingsMenu.AddComponent<UISettings>();
        settings.audioMixer = Assets.Mixer;
        // Each volume slider passes its new value to a separate UISettings method.
        Slider("MasterVolume", manager.settingsMenu).onValueChanged.AddListener(settings.SetGlobalVolume);
        Slider("MusicVolume", manager.settingsMenu).onValueChanged.AddListener(settings.SetMusicVolume);
        Slider("SoundVolume", manager.settingsMenu).onValueChanged.AddListener(settings.SetSoundsVolume);
        settings.isFullscreenToggle = Assets.Ui("Fullscreen", manager.settingsMenu).AddComponent<Toggle>();
        settings.qualityDropdown = Dropdown("Quality", manager.settingsMenu, QualitySettings.names);
        // One row per enum value. For a value X, the objects are named RebindXRow, RebindXKey and
        // RebindX, and the button starts rebinding of X.
        foreach (KeyRebinding.PlayerActions action in Enum.GetValues(typeof(KeyRebinding.PlayerActions)))
        {
            var row = Assets.Ui("Rebind" + action + "Row", manager.settingsMenu).AddComponent<KeyRebinding>();
            row.targetAction = action;
            row.bindingText = Assets.Text(row.gameObject, "Rebind" + action + "Key");
            row.button = Assets.Button(row.gameObject, "Rebind" + action, "", row.StartRebinding);
        }
        // All three sub panels go back through CloseMenu, while Resume calls CloseCompletely.
        Assets.Button(manager.settingsMenu, "Back", "", manager.CloseMenu);

        manager.creditsMenu = Assets.Ui("CreditsPanel", manager.menuContainer);
        Assets.Button(manager.creditsMenu, "Back", "", manager.CloseMenu);
        manager.howToPlayMenu = Assets.Ui("HowToPlayPanel", manager.menuContainer);
        Assets.Button(manager.howToPlayMenu, "Back", "", manager.CloseMenu);
    }

    private static Slider Slider(string name, GameObject parent)
    {
        var slider = Assets.Ui(name, parent).AddComponent<Slider>();
        // The range runs from 0.0001 to 1, and the slider starts at the maximum.
        slider.minValue = 0.0001f;
        slider.maxValue = 1;
        slider.value = 1;
        return slider;
    }

    private static TMP_Dropdown Dropdown(string name, GameObject parent, params string[] options)
    {
        var dropdown = Assets.Ui(name, parent).AddComponent<TMP_Dropdown>();
        foreach (var option in options)
        {
            // Options are added in QualitySettings.names order, so option index i is quality level
            // i.
            dropdown.options.Add(new TMP_Dropdown.OptionData(option));
        }

        return dropdown;
    }
}
