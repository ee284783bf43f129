using System.Text.Json.Nodes;
using Deathrun;
using Deathrun.Data;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using static Level;

public class RoundTests
{
    // Steps frames until the state is reached and returns how many it took.
    private static int FramesUntil(GameState state)
    {
        var frames = 0;
        while (State != state && frames < 1500)
        {
            Frames(1);
            frames++;
        }

        Assert.Equal(state, State);
        return frames;
    }

    // The runners' win adds their point, "GESICHERT" with the score rolling and
    // "runner:builder"; 3 s later RoundEnd, 1 s later build time with the runner at its spawn
    // point, the MacGuffin back, 25 s to build.
    [Fact]
    public void RunnersWinScoresAndStartsNextRound()
    {
        Enter(false);
        Run();
        Do("press <Keyboard>/w");
        Until(() => State == GameState.RunnerWon);
        Do("release <Keyboard>/w");
        Until(() => Printed("[text] RoundMessage: GESICHERT"));
        Assert.True(Printed("[text] Score: 1:0"));
        Assert.Equal("1", Text("RunnerScoreBottom"));
        Until(() => Text("RunnerScoreTop") == "1");
        Assert.True(Printed("[audio] pointAdded"));
        Assert.InRange(FramesUntil(GameState.RoundEnd), 148, 152);
        Assert.InRange(FramesUntil(GameState.BuildTime), 49, 51);
        Frames(2);
        Assert.True(Runner.position == new Vector3(0, 0, 2));
        Assert.True(MacGuffin.transform.position == new Vector3(0, 0.15f, 12));
        Assert.False(MacGuffin.isCarried);
        Assert.Equal("0:25", Text("TimerText"));
        Assert.Equal("Bauzeit", Text("TimerTitle"));
        Assert.Equal("1:0", Text("Score"));
    }

    // Rounds and game end: a builders' win ("VERLOREN") leads to 5 s of build time with building
    // locked; the third builders' point ends the game with "0:3" and the builders as winners, and
    // no further round starts.
    [Fact]
    public void BuildersWinThreeRoundsAndTheGame()
    {
        Enter(false);
        Run();
        Drown();
        Assert.Equal(GameState.BuilderWon, State);
        Until(() => Printed("[text] RoundMessage: VERLOREN"));
        Assert.True(Printed("[text] Score: 0:1"));
        FramesUntil(GameState.RoundEnd);
        FramesUntil(GameState.BuildTime);
        Frames(2);
        Assert.Equal("0:05", Text("TimerText"));
        Assert.Equal("Nächste Runde", Text("TimerTitle"));
        Assert.False(Gm.InputManager.canBuild);
        Assert.Equal(PlayerType.Runner, Me.PlayerType);

        for (var round = 2; round <= 3; round++)
        {
            Run();
            Drown();
            Until(() => Printed("[text] Score: 0:" + round));
        }

        Until(() => Printed("[audio] fanfare"));
        Assert.Equal("0:3", Text("FinalScore"));
        Assert.NotNull(Find("BuilderWin"));
        Assert.Null(Find("RunnerWin"));
        Frames(300);
        Assert.Equal(GameState.BuilderWon, State);
    }

    // The progress map shows one marker per runner in its colour, alive or dead, the
    // MacGuffin marker raised while carried and the UFO slider at the place that the builder's
    // copy streams once it has taken over the builder camera's view.
    [Fact]
    public void ProgressMapShowsRunnersMacGuffinAndUfo()
    {
        RawClient cyan = null, builder = null;
        Enter(false, () =>
        {
            cyan = Other("Cyan", -3);
            builder = new RawClient();
            builder.Join(PhotonNetwork.CurrentRoom.Name);
        });
        using (cyan)
        using (builder)
        {
            Run();
            var markers = Find("Runners").GetComponentsInChildren<UIMapRunner>();
            Assert.Equal(2, markers.Length);
            Assert.Equal(new Color(0.0f, 0.07f, 0.61f), markers[0].fill.color);
            Assert.Equal(new Color(0.35f, 0.65f, 1.0f), markers[1].fill.color);
            Assert.All(markers, m => Assert.True(m.liveUI.activeSelf && !m.deadUI.activeSelf));
            var marker = Find("MacGuffinMarker").GetComponent<RectTransform>();
            Assert.Equal(0, marker.anchoredPosition.y);
            Do("press <Keyboard>/w");
            Until(() => MacGuffin.isCarried);
            Frames(100);
            Do("release <Keyboard>/w");
            Assert.Equal(30, marker.anchoredPosition.y);
            Assert.InRange(markers[0].slider.value, 0.15f, 0.25f);
            var ufo = Find("UFO").GetComponent<Slider>();
            Assert.InRange(ufo.value, 0.45f, 0.5f);
            var view = Get<BuilderCamController>().GetComponent<PhotonView>().ViewID;
            builder.Send(new JsonObject { ["op"] = "ev", ["to"] = "others", ["k"] = "own", ["v"] = view, ["o"] = builder.Actor });
            var place = new JsonArray("a", new JsonArray("f", 0.8f));
            builder.Send(new JsonObject { ["op"] = "ev", ["to"] = "others", ["k"] = "ser", ["s"] = new JsonArray(new JsonArray(view, place)) });
            Frames(150);
            Assert.InRange(ufo.value, 0.78f, 0.8f);

            Drown();
            Frames(2);
            markers = Find("Runners").GetComponentsInChildren<UIMapRunner>();
            Assert.True(markers[0].deadUI.activeSelf && !markers[0].liveUI.activeSelf);
            Assert.True(markers[1].liveUI.activeSelf && !markers[1].deadUI.activeSelf);
        }
    }
}
