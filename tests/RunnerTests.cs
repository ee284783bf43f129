using System;
using Deathrun;
using UnityEngine;
using Xunit;
using static Game;
using static Level;

public class RunnerTests
{
    // The mouse turns the camera, WASD relative to it, sprint and sneak, wave with the happy face, the jetpack
    // draining fuel in the air and refilling on the ground with its bar, faster falling, the
    // animator values and the movement sound's pitch.
    [Fact]
    public void RunnerRunsFliesAndWaves()
    {
        Enter(false);
        var runner = Get<PlayerLocomotion>();
        var body = runner.GetComponent<Rigidbody>();
        var animator = runner.GetComponent<Animator>();
        var faces = runner.GetComponent<Faces>();
        var movementSound = runner.GetComponent<RigidbodySound>().movementBase;
        var fuelUi = Find("Fuel").GetComponent<CanvasGroup>();
        var bar = (RectTransform) Find("FuelBar").transform;

        // The mouse moves right for 15 frames and the camera orbits 90 degrees (300 a second) to
        // look along +x: forward (W) is +x now, right (D) is -z.
        for (var x = 970; x <= 1110; x += 10)
        {
            Do($"mouse {x} 540");
            Frames(1);
        }

        Assert.InRange(Camera.main.transform.forward.x, 0.85f, 0.9f);
        Do("press <Keyboard>/w");
        Frames(20);
        Assert.True(body.velocity.x > 4 && Math.Abs(body.velocity.z) < 0.1f, "W: " + body.velocity);
        Assert.InRange(runner.transform.eulerAngles.y, 85, 95);
        Assert.True(animator.GetFloat("Vertical") > 0.9f);
        Assert.InRange(movementSound.pitch, 1.15f, 1.3f);
        Do("release <Keyboard>/w");
        Do("press <Keyboard>/d");
        Frames(20);
        Assert.True(body.velocity.z < -4 && Math.Abs(body.velocity.x) < 0.5f, "D: " + body.velocity);
        Do("release <Keyboard>/d");

        Do("press <Keyboard>/leftShift");
        Do("press <Keyboard>/leftCtrl");
        Do("press <Keyboard>/f");
        Frames(2);
        Assert.True(runner.isSprinting && runner.isSneaking && animator.GetBool("isWaving"));
        Assert.Equal(Faces.FaceType.Happy, faces.ActiveFace);
        Assert.Equal("FaceHappy", faces.faceRenderer.materials[1].mainTexture.name);
        Do("release <Keyboard>/leftShift");
        Do("release <Keyboard>/leftCtrl");
        Do("release <Keyboard>/f");
        Frames(30);
        Assert.False(runner.isSprinting || runner.isSneaking || animator.GetBool("isWaving"));
        Assert.Equal(Faces.FaceType.Neutral, faces.ActiveFace);
        Assert.Equal(0f, fuelUi.alpha);

        Do("press <Keyboard>/space");
        Frames(5);
        Assert.True(animator.GetBool("isJumping") && body.velocity.y > 0);
        Assert.InRange(runner.currentFuel, 0.09f, 0.11f);
        Frames(10);
        Assert.Equal(1f, fuelUi.alpha);
        Assert.True(movementSound.pitch > 1.3f);
        Assert.True(runner.currentFuel <= 0);
        Assert.Equal(434f, bar.sizeDelta.y);
        Do("release <Keyboard>/space");
        Until(() => !runner.isGrounded);
        var fuel = runner.currentFuel;
        Until(() => body.velocity.y < 0);
        var before = body.velocity.y;
        Frames(1);
        Assert.Equal(before - 1.5f * 9.81f * 0.02f, body.velocity.y, 3);
        Assert.Equal(fuel, runner.currentFuel);
        Until(() => runner.isGrounded);
        Frames(10);
        Assert.True(runner.currentFuel > fuel);
        Assert.InRange(bar.sizeDelta.y, 434.5f, 13918);
        Until(() => runner.currentFuel >= runner.maxFuel);
        Assert.Equal(1f, fuelUi.alpha);
        Frames(70);
        Assert.Equal(0f, fuelUi.alpha);
        Assert.False(PrintedStart("[error]"));
    }
}
