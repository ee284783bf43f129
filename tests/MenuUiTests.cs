using Deathrun;
using Deathrun.Data;
using Deathrun.MapGrid;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game;
using static Level;

public class MenuUiTests
{
    // The menu key opens the pause menu and closes it; the hamburger and exit only in the
    // menu scene, leave in the lobby; the open menu freezes the runner until it closes; exit quits.
    [Fact]
    public void PauseMenuOpensClosesAndPausesTheRunner()
    {
        Start();
        Assert.NotNull(Find("Hamburger"));
        Press("<Keyboard>/escape");
        Assert.True(Find("MainPanel") && Find("Exit") && !Find("Leave") && !Find("Hamburger"));
        Press("<Keyboard>/escape");
        Assert.True(!Find("MenuContainer") && Find("Hamburger"));

        Lobby();
        var runner = Get<PlayerManager>().transform;
        Assert.Null(Find("Hamburger"));
        Press("<Keyboard>/escape");
        Assert.True(Find("Leave") && !Find("Exit"));
        Do("press <Keyboard>/w");
        Frames(10);
        Do("release <Keyboard>/w");
        Assert.Equal(0f, runner.position.z, 2);
        Press("<Keyboard>/escape");
        Assert.Null(Find("MenuContainer"));
        Do("press <Keyboard>/w");
        Frames(10);
        Do("release <Keyboard>/w");
        Assert.True(runner.position.z > 0.3f);

        Start();
        Do("click Hamburger");
        Do("click Exit");
        Assert.True(EngineHost.QuitRequested);
    }

    // Settings, credits and how-to-play step back to the main panel by their back button and by
    // the menu key; the menu key closes the main panel.
    [Fact]
    public void SubmenusStepBackToMain()
    {
        Start();
        Do("click Hamburger");
        foreach (var (button, panel) in new[] { ("Settings", "SettingsPanel"), ("Credits", "CreditsPanel"), ("HowToPlay", "HowToPlayPanel") })
        {
            Do("click " + button);
            Assert.True(Find(panel) && !Find("MainPanel"), panel);
            Do("click Back");
            Assert.True(Find("MainPanel") && !Find(panel), panel);
            Do("click " + button);
            Press("<Keyboard>/escape");
            Assert.True(Find("MainPanel") && !Find(panel), panel);
        }

        Press("<Keyboard>/escape");
        Assert.True(!Find("MenuContainer") && Find("Hamburger"));
        Assert.False(PrintedStart("[error]"));
    }

    // The volume sliders set the mixer in decibels, quality and fullscreen apply; a
    // rebinding row shows its key, waits for input, and the next key pressed drives the action in
    // place of the old one.
    [Fact]
    public void SettingsApply()
    {
        Lobby();
        var runner = Get<PlayerManager>().transform;
        Press("<Keyboard>/escape");
        Do("click Settings");
        Frames(1);
        Do("set MasterVolume 0.1");
        Do("set MusicVolume 0.01");
        Do("set SoundVolume 0.5");
        Assets.Mixer.GetFloat("Master", out var master);
        Assets.Mixer.GetFloat("Music", out var music);
        Assets.Mixer.GetFloat("SFX", out var sfx);
        Assert.Equal(-20f, master, 3);
        Assert.Equal(-40f, music, 3);
        Assert.Equal(-6.0206f, sfx, 3);
        Do("set Quality 0");
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Do("set Fullscreen false");
        Assert.False(Screen.fullScreen);

        Assert.Equal("W", Text("RebindFORWARDKey"));
        Do("click RebindFORWARD");
        Assert.Equal("WARTE AUF EINGABE", Text("RebindFORWARDKey"));
        Press("<Keyboard>/u");
        Assert.Equal("U", Text("RebindFORWARDKey"));
        Press("<Keyboard>/escape");
        Press("<Keyboard>/escape");
        Do("press <Keyboard>/w");
        Frames(10);
        Do("release <Keyboard>/w");
        Assert.Equal(0f, runner.position.z, 2);
        Do("press <Keyboard>/u");
        Frames(10);
        Do("release <Keyboard>/u");
        Assert.True(runner.position.z > 0.3f);
    }

    // A free cursor in the menu and lobby, hidden and locked for the runner; the hover
    // image, slide and bold over an interactable button, a greyed button without them.
    [Fact]
    public void CursorAndButtonHover()
    {
        Start();
        Frames(1);
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None);
        Assert.Equal("cursorIdle", Cursor.texture.name);
        Assert.Equal(-200f, Find("QuickPlayBackground").transform.localPosition.x, 2);
        Do("hover QuickPlay");
        Frames(20);
        Assert.Equal("cursorActive", Cursor.texture.name);
        Assert.Equal(0f, Find("QuickPlayBackground").transform.localPosition.x, 2);
        Assert.Equal(FontStyles.Bold | FontStyles.UpperCase, Find("QuickPlayText").GetComponent<TMP_Text>().fontStyle);
        Do("hover SwitchBackground");
        Frames(20);
        Assert.Equal("cursorIdle", Cursor.texture.name);
        Assert.Equal(-200f, Find("QuickPlayBackground").transform.localPosition.x, 2);
        Assert.Equal(FontStyles.UpperCase, Find("QuickPlayText").GetComponent<TMP_Text>().fontStyle);

        Do("click Private");
        var rest = Find("JoinBackground").transform.localPosition.x;
        Do("hover Join");
        Frames(20);
        Assert.Equal(0.3f, Find("JoinText").GetComponent<TMP_Text>().color.a, 2);
        Assert.Equal("cursorIdle", Cursor.texture.name);
        Assert.Equal(rest, Find("JoinBackground").transform.localPosition.x);

        Enter(false, () => Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None));
        Assert.True(!Cursor.visible && Cursor.lockState == CursorLockMode.Locked);
    }

    // In the level the pause menu frees the builder's cursor and pauses its input, and closing it
    // restores both: the scroll stopped, none started and interaction blocked while open; a
    // spectator's cursor is locked.
    [Fact]
    public void LevelPauseAndCursorByRole()
    {
        Enter(true);
        var player = GameManager.Instance.activePlayer;
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None);
        var cam = GameManager.Instance.builderCam.transform;
        var grid = Get<TrapGrid>();
        Do("press <Keyboard>/d");
        Frames(5);
        var z = cam.position.z;
        Assert.True(z > 50);
        Press("<Keyboard>/escape");
        Frames(5);
        Assert.Equal(z, cam.position.z, 2);
        Assert.False(grid.canInteract);
        Do("release <Keyboard>/d");
        Do("press <Keyboard>/d");
        Frames(5);
        Do("release <Keyboard>/d");
        Assert.Equal(z, cam.position.z, 2);
        Press("<Keyboard>/escape");
        Assert.True(grid.canInteract);
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None);
        Do("press <Keyboard>/d");
        Frames(5);
        Do("release <Keyboard>/d");
        Assert.True(cam.position.z > z + 1);

        player.SetRole(PlayerType.Spectator);
        Press("<Keyboard>/escape");
        Assert.True(Cursor.visible);
        Press("<Keyboard>/escape");
        Assert.True(!Cursor.visible && Cursor.lockState == CursorLockMode.Locked);
    }
}
