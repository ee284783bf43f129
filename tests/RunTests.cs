using System.Linq;
using System.Text.Json.Nodes;
using Deathrun;
using Deathrun.Data;
using Deathrun.MapGrid;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using static Level;

public class RunTests
{
    // In the run the builder clicks a flame: it fires with its linked neighbour, the outline
    // shows the cooldown, and a click in the cooldown does nothing (killing: RemoteTrapsPushAndKill).
    [Fact]
    public void BuilderFiresLinkedTraps()
    {
        Builder("Feuerfalle");
        Pick(Item("Feuerfalle"));
        Tile(2, 5);
        Click();
        Tile(2, 6);
        Click();
        Run();
        Frames(2);
        Click();
        Until(() => Count("[audio] flame") == 2);
        var outline = Traps()[1].outline.GetComponent<LineRenderer>();
        Frames(5);
        Assert.True(outline.startColor.r > 0.9f && outline.startColor.g < 0.1f);
        Frames(250);
        Assert.InRange(outline.startColor.g, 0.4f, 0.6f);
        Click();
        Frames(10);
        Assert.Equal(2, Count("[audio] flame"));
        Frames(260);
        Assert.Equal(Color.white, outline.startColor);
        Click();
        Until(() => Count("[audio] flame") == 4);
    }

    // A and D move the builder camera along the course and the UFO slider follows, and the
    // camera's place is streamed to the others' maps; the hide button hides the UFO for its active
    // time, then reloads.
    [Fact]
    public void BuilderCameraScrollsAndUfoHides()
    {
        RawClient other = null;
        Enter(true, () =>
        {
            other = new RawClient();
            other.Join(PhotonNetwork.CurrentRoom.Name);
        });
        using var _ = other;
        Run();
        var ufo = Find("UFO").GetComponent<Slider>();
        Do("press <Keyboard>/d");
        Frames(50);
        Do("release <Keyboard>/d");
        Frames(100);
        Assert.InRange(Camera.main.transform.position.z, 69, 71);
        Assert.InRange(ufo.value, 0.65f, 0.71f);
        var view = Get<BuilderCamController>().GetComponent<PhotonView>().ViewID;
        var streamed = other.Find("ev", m => (string)m["k"] == "ser" && m["s"].AsArray().Any(e => (int)e[0] == view));
        Assert.InRange((float)streamed["s"].AsArray().First(e => (int)e[0] == view)[1][1][1], 0.69f, 0.71f);
        Do("press <Keyboard>/a");
        Frames(25);
        Do("release <Keyboard>/a");
        Assert.InRange(Get<BuilderCamController>().currentTrackPos, 0.59f, 0.61f);

        var hide = Find("HideUFO").GetComponent<Button>();
        var group = ufo.GetComponent<CanvasGroup>();
        Do("click HideUFO");
        Frames(30);
        Assert.Equal(0.3f, group.alpha, 2);
        Assert.False(hide.interactable);
        Frames(250);
        Assert.Equal(1f, group.alpha, 2);
        Assert.False(hide.interactable);
        Frames(500);
        Assert.True(hide.interactable);
    }

    // The runner picks the MacGuffin up (it becomes the owner); holding Interact charges a
    // throw (meter, trajectory, sound), releasing throws it and it comes to rest on the course;
    // walked into again within 0.5 s it is not caught, later it is; carried into the goal zone,
    // the runners win. Before that, while another runner carries it, walking into it takes
    // nothing, and when that runner leaves the room carrying it, it falls on this client.
    [Fact]
    public void RunnerCarriesThrowsAndScores()
    {
        RawClient cyan = null;
        Enter(false, () => cyan = Other("Cyan", -3));
        Run();
        var view = MacGuffin.photonView.ViewID;
        cyan.Send(new JsonObject { ["op"] = "ev", ["to"] = "others", ["k"] = "own", ["v"] = view, ["o"] = cyan.Actor });
        var carried = new JsonArray("a", new JsonArray("f", 100f), new JsonArray("b", true), new JsonArray("v", 0, 1, 12), new JsonArray("q", 0, 0, 0, 1));
        cyan.Send(new JsonObject { ["op"] = "ev", ["to"] = "others", ["k"] = "ser", ["s"] = new JsonArray(new JsonArray(view, carried)) });
        Until(() => MacGuffin.isCarried);
        Do("press <Keyboard>/w");
        Until(() => Runner.position.z > 11);
        Frames(10);
        Do("release <Keyboard>/w");
        Assert.False(MacGuffin.photonView.IsMine);
        Do("press <Keyboard>/s");
        Until(() => Runner.position.z < 8);
        Do("release <Keyboard>/s");
        cyan.Dispose();
        Until(() => MacGuffin.photonView.IsMine);
        Until(() => MacGuffin.transform.position.y < 0.2f);
        Assert.False(MacGuffin.isCarried);

        Do("press <Keyboard>/w");
        Until(() => MacGuffin.isCarried);
        Do("release <Keyboard>/w");
        Assert.True(MacGuffin.photonView.IsMine);
        Assert.True(Printed("[audio] macGuffinPickup"));
        Frames(20);
        Do("press <Keyboard>/e");
        Frames(20);
        Assert.Equal(1f, Find("Throw").GetComponent<CanvasGroup>().alpha, 2);
        Assert.True(Printed("[audio] throwCharge"));
        Assert.True(Find("ThrowLine").GetComponent<LineRenderer>().positionCount > 5);
        Do("release <Keyboard>/e");
        Do("press <Keyboard>/s");
        Frames(6);
        Assert.False(MacGuffin.isCarried);
        Assert.True(Printed("[audio] throw"));
        Do("release <Keyboard>/s");
        Do("press <Keyboard>/w");
        Frames(50);
        Assert.False(MacGuffin.isCarried);
        Do("release <Keyboard>/w");
        Frames(100);
        Assert.Equal(Vector3.zero, MacGuffin.GetComponent<Rigidbody>().velocity);
        Assert.Equal(0.15f, MacGuffin.transform.position.y, 2);
        Do("press <Keyboard>/s");
        Until(() => MacGuffin.isCarried);
        Do("release <Keyboard>/s");
        Do("press <Keyboard>/w");
        Until(() => State == GameState.RunnerWon);
        Assert.InRange(MacGuffin.transform.position.z, 91, 93);
    }

    // The local runner falls into the water, the jetpack firing: dead face (kept through
    // the fall until the next round's respawn), explosion, spectator; the dead panel names the
    // watched runner, the switch key cycles the living ones; when the other two die on their
    // clients, no runner is left and the builders win.
    [Fact]
    public void DeadRunnerSpectates()
    {
        RawClient cyan = null, green = null;
        Enter(false, () =>
        {
            cyan = Other("Cyan", -3);
            green = Other("Green", 0);
        });
        using (cyan)
        using (green)
        {
            Assert.Equal(3, Gm.allPlayers.Count(p => p.PlayerType == PlayerType.Runner));
            Run();
            var face = Runner.GetComponent<Faces>().faceRenderer.materials[1];
            Do("press <Keyboard>/d");
            Until(() => Runner.position.y < -7);
            Assert.True(Runner.GetComponent<Rigidbody>().velocity.x > 4, "falling: " + Runner.GetComponent<Rigidbody>().velocity);
            Do("press <Keyboard>/space");
            Until(() => Me.PlayerType == PlayerType.Spectator);
            Do("release <Keyboard>/space");
            Do("release <Keyboard>/d");
            Assert.Equal("FaceDead", face.mainTexture.name);
            Assert.True(Printed("[audio] explosion"));
            Assert.NotNull(Find("SpectatorCam"));
            Assert.Equal(GameState.Running, State);
            Until(() => Find("DeadPanel") && Text("Watching") == "Spieler Cyan");
            Press("<Keyboard>/tab");
            Assert.Equal("Spieler Grün", Text("Watching"));
            Press("<Keyboard>/tab");
            Assert.Equal("Spieler Cyan", Text("Watching"));

            // A runner's death on its own client: the death and its role, both sent by that client.
            void Dies(RawClient other)
            {
                Rpc(other, other.Actor * 1000 + 1, "NetworkedPlayerDied");
                Rpc(other, other.Actor * 1000 + 1, "SetRoleNetwork", (int)PlayerType.Spectator);
            }

            Dies(cyan);
            Until(() => Gm.allPlayers.Count(p => p.PlayerType == PlayerType.Runner) == 1);
            Assert.Equal(GameState.Running, State);
            Dies(green);
            Until(() => State == GameState.BuilderWon);
            Assert.Null(cyan.Find("ev", m => (string)m["m"] == "SetRoleNetwork" && (int)m["v"] == cyan.Actor * 1000 + 1 && (int)m["a"][1][1] == (int)PlayerType.Spectator));
            Assert.Equal("FaceDead", face.mainTexture.name);
            Until(() => State == GameState.BuildTime);
            Frames(2);
            Assert.Equal("FaceNeutral", face.mainTexture.name);
        }
    }

    // Traps of a remote builder, placed and fired on its client: a pusher (a touch trap) fires
    // when the runner enters and knocks it back; a flame fired while the runner stands in it fires
    // its linked neighbour and kills the runner.
    [Fact]
    public void RemoteTrapsPushAndKill()
    {
        RawClient builder = null;
        Enter(false, () =>
        {
            builder = new RawClient();
            builder.Join(PhotonNetwork.CurrentRoom.Name);
        });
        using (builder)
        {
            var grid = Get<TrapGrid>().GetComponent<PhotonView>().ViewID;
            // One placement a frame, as clicks come (placed in one frame, two flames link twice).
            foreach (var place in new[] { new[] { 1, 2, 0, 0 }, new[] { 1, 1, 0, 0 }, new[] { 2, 2, 1, 1 } })
            {
                var count = Traps().Count;
                Rpc(builder, grid, "NetworkPlaceTrap", place);
                Until(() => Traps().Count > count);
                Frames(1);
            }

            Run();
            Do("press <Keyboard>/w");
            Until(() => Printed("[audio] pusher"));
            Until(() => Runner.GetComponent<Faces>().ActiveFace == Faces.FaceType.Ohno);
            Do("release <Keyboard>/w");
            Frames(60);
            Assert.True(Runner.position.z < 28);
            Assert.Equal(0, Count("[audio] flame"));

            Do("press <Keyboard>/w");
            Until(() => Runner.position.z > 31);
            Do("release <Keyboard>/w");
            Frames(10);
            Rpc(builder, grid, "NetworkedTriggerDynamicTrap", 0);
            Until(() => State == GameState.BuilderWon);
            Assert.Equal(2, Count("[audio] flame"));
            Assert.Equal(Faces.FaceType.Dead, Runner.GetComponent<Faces>().ActiveFace);
        }
    }

    // The MacGuffin: dropped off the course it falls into the reset zone and is put back whole; a
    // light throw does no damage, a hard one dents it, the second leaves it whole, the third breaks
    // it and the builders win.
    [Fact]
    public void MacGuffinResetsDamagesAndBreaks()
    {
        Enter(false);
        Run();
        var model = MacGuffin.transform;
        Do("press <Keyboard>/w");
        Until(() => MacGuffin.isCarried);
        Do("release <Keyboard>/w");
        Do("press <Keyboard>/d");
        Until(() => Runner.position.x > 8.6f);
        Do("release <Keyboard>/d");
        Frames(10);
        Press("<Keyboard>/e");
        Until(() => MacGuffin.transform.position == new Vector3(0, 0.15f, 12));
        Assert.True(Runner.position.x > 9);
        Assert.True(model.Find("MacGuffinIntact").gameObject.activeSelf);

        Do("press <Keyboard>/w");
        Until(() => Runner.position.z > 11.2f);
        Do("release <Keyboard>/w");
        Do("press <Keyboard>/a");
        Until(() => MacGuffin.isCarried);
        Do("release <Keyboard>/a");
        Do("press <Keyboard>/e");
        Frames(10);
        Do("release <Keyboard>/e");
        Frames(40);
        Assert.False(Printed("[audio] macGuffinHit"));
        Assert.True(model.Find("MacGuffinIntact").gameObject.activeSelf);

        Do("press <Keyboard>/s");
        Frames(15);
        Do("release <Keyboard>/s");
        HardThrow();
        Until(() => Printed("[audio] macGuffinHit"));
        Assert.False(model.Find("MacGuffinBroken").gameObject.activeSelf);
        Assert.False(model.Find("MacGuffinIntact").gameObject.activeSelf);
        HardThrow();
        Until(() => Count("[audio] macGuffinHit") == 2);
        Assert.Equal(GameState.Running, State);
        HardThrow();
        Until(() => State == GameState.BuilderWon);
        Assert.True(Printed("[audio] macGuffinBroken"));
        Assert.True(model.Find("MacGuffinBroken").gameObject.activeSelf);
        Assert.False(model.Find("MacGuffinIntact").gameObject.activeSelf);
    }

    // A MacGuffin that resets on death: the breaking hit puts it back whole and the round goes on.
    [Fact]
    public void MacGuffinResetOnDeathKeepsTheRound()
    {
        Enter(false);
        Run();
        MacGuffin.SetField("resetOnDeath", true);
        MacGuffin.SetField("useFixedDamage", true);
        MacGuffin.SetField("damageFixed", 100f);
        HardThrow();
        Until(() => MacGuffin.transform.position == new Vector3(0, 0.15f, 12));
        Frames(50);
        Assert.Equal(GameState.Running, State);
        Assert.True(MacGuffin.transform.Find("MacGuffinIntact").gameObject.activeSelf);
    }
}
