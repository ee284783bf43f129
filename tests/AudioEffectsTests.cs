using System.Linq;
using Cinemachine;
using Deathrun;
using Deathrun.Animations.Trailer;
using UnityEngine;
using Xunit;
using static Game;
using static Level;

public class AudioEffectsTests
{
    // The menu's music plays its intro, then its loop; the lobby's plays its loop; a button
    // plays its effect by name; the debug effect plays on the transition source; a fade turns the
    // music into another loop.
    [Fact]
    public void MusicAndEffects()
    {
        Start();
        var audio = GameManager.Instance.AudioManager;
        // The intro must play first, and the loop only after it has finished.
        Assert.True(Printed("[audio] menuIntro") && !Printed("[audio] menuLoop"));
        Until(() => Printed("[audio] menuLoop"));
        Assert.True(audio.loopAudioSource.isPlaying && audio.loopAudioSource.loop && !audio.transitionAudioSource.isPlaying);
        Do("click Private");
        Assert.True(Printed("[audio] click1"));

        audio.DebugEffect("debug");
        Assert.True(Printed("[audio] debug") && audio.transitionAudioSource.isPlaying);
        audio.FadeIntoLoop(1, "levelLoop");
        Until(() => audio.loopAudioSource.clip.name == "levelLoop" && audio.loopAudioSource.isPlaying);
        // Right after the switch the new loop starts nearly silent, so it is faded in rather than
        // cut in.
        Assert.True(audio.loopAudioSource.volume < 0.1f && !audio.transitionAudioSource.isPlaying);
        Frames(30);
        Assert.Equal(1f, audio.loopAudioSource.volume);

        Lobby();
        audio = GameManager.Instance.AudioManager;
        Assert.True(audio.loopAudioSource.clip.name == "lobbyLoop" && audio.loopAudioSource.isPlaying);
    }

    // An effect within its cooldown is skipped and plays again after it, without holding back other
    // effects (also the buttons' hover sound within one frame); an unknown name only warns.
    [Fact]
    public void EffectCooldownAndUnknownName()
    {
        Start();
        var audio = GameManager.Instance.AudioManager;
        // With a 100 ms cooldown on click2, three frames stay inside it and six pass it. The
        // second immediate call and the one after three frames are skipped, while click3 still
        // plays.
        audio.audioClips.First(a => a.clipName == "click2").msBetween = 100;
        audio.SoundEffect("click2");
        audio.SoundEffect("click2");
        audio.SoundEffect("click3");
        Frames(3);
        audio.SoundEffect("click2");
        Assert.Equal(1, Count("[audio] click2"));
        Assert.Equal(1, Count("[audio] click3"));
        Frames(3);
        audio.SoundEffect("click2");
        Assert.Equal(2, Count("[audio] click2"));

        // Hover sounds are limited to one per frame across buttons, not per button. Three hovers
        // in one frame print once, and the next frame prints again.
        Do("hover QuickPlay");
        Do("hover SwitchBackground");
        Do("hover QuickPlay");
        Assert.Equal(1, Count("[audio] hover1"));
        Frames(1);
        Do("hover SwitchBackground");
        Do("hover QuickPlay");
        Assert.Equal(2, Count("[audio] hover1"));

        audio.SoundEffect("nope");
        Assert.True(Printed("[warning] Ey du ~, der effect \"nope\" existiert nich"));
        // An unknown name logs only a warning, never an error.
        Assert.False(PrintedStart("[error]"));
    }

    // Rotating props, the ragdoll's thruster, the trailer's face switch, paused particles,
    // the lobby camera bound to the local runner, random floor tiles, the jetpack glow and the
    // water's splash (a trap clearing decoration: BuilderPlacesTurnsAndRemovesTraps).
    [Fact]
    public void SceneEffects()
    {
        Start();
        var showcase = Find("Showcase").transform;
        var yaw = showcase.eulerAngles.y;
        Frames(50);
        // eulerAngles wraps into [0, 360), so the expected yaw is taken modulo 360. The showcase
        // turns 30 degrees over 50 frames, compared to whole degrees.
        Assert.Equal((yaw + 30) % 360, showcase.eulerAngles.y, 0);
        var ragdoll = Find("Ragdoll");
        Assert.Equal(0f, ragdoll.GetComponent<Rigidbody>().velocity.z);
        ragdoll.GetComponent<RagdollThruster>().EnableRagdollThruster = true;
        Frames(10);
        Assert.True(ragdoll.GetComponent<Rigidbody>().velocity.z > 0.5f);
        var face = Find("TrailerRunner").GetComponent<BlueSignalReceiver>();
        face.TurnBad();
        Assert.Equal("FaceOhno", face.faceRenderer.materials[1].mainTexture.name);
        face.TurnGood();
        Assert.Equal("FaceHappy", face.faceRenderer.materials[1].mainTexture.name);

        Enter(false, () =>
        {
            Assert.True(Find("Sparkles").GetComponent<ParticleSystem>().isPaused);
            Assert.Same(Runner, Find("LobbyCam").GetComponent<CinemachineVirtualCamera>().Follow);
            Assert.False(Find("LobbyCam").GetComponent<CamSelector>());
            Assert.Contains(Find("Floor").GetComponent<MeshFilter>().sharedMesh.name, new[] { "FloorA", "FloorB" });
        });
        Assert.True(Find("Sparks").GetComponent<ParticleSystem>().isPaused);
        var tiles = EngineHost.AllObjects().Where(o => o.name == "FloorTile").ToList();
        Assert.Equal(5, tiles.Count);
        Assert.All(tiles, t => Assert.Contains(t.GetComponent<MeshFilter>().sharedMesh.name, new[] { "FloorA", "FloorB", "FloorC" }));
        var windmill = Find("Windmill").transform;
        yaw = windmill.eulerAngles.y;
        Frames(50);
        // The windmill turns faster: 45 degrees over 50 frames.
        Assert.Equal((yaw + 45) % 360, windmill.eulerAngles.y, 0);

        var flame = Find("Jetpack").GetComponent<ParticleSystem>();
        var sparks = Find("JetpackSparks").GetComponent<ParticleSystem>();
        var light = Find("JetpackLight").GetComponent<Light>();
        Do("press <Keyboard>/space");
        Frames(3);
        // While thrusting, the flame speed is 9 and sparks emit 20 per second. Once grounded they
        // drop back to 5 and 10.
        Assert.Equal(9f, flame.main.startSpeed.constant, 3);
        Assert.Equal(20f, sparks.emission.rateOverTime.constant, 3);
        Assert.InRange(light.transform.position.y, 0.1f, 0.15f);
        Assert.InRange(light.intensity, 0.95f, 0.9999f);
        Frames(10);
        Do("release <Keyboard>/space");
        // The resting values are checked only after landing and the jump flag clearing. The two
        // extra frames let the effects update.
        Until(() => Runner.GetComponent<PlayerLocomotion>().isGrounded && !Runner.GetComponent<Animator>().GetBool("isJumping"));
        Frames(2);
        Assert.Equal(5f, flame.main.startSpeed.constant, 3);
        Assert.Equal(10f, sparks.emission.rateOverTime.constant, 3);

        Do("press <Keyboard>/d");
        Until(() => Printed("[audio] splash"), 400);
        Do("release <Keyboard>/d");
    }
}
