/*
 * Builds the networked player object and, on its own, a Runner animator controller with three
 * looping states. The root carries NetworkPlayer and a PhotonView. Its Runner child holds the
 * body, movement, input, interaction, faces and sounds, and it streams its transform through a
 * second PhotonView. A follow camera and a spectator camera sit beside the runner. Build ends by
 * giving NetworkPlayer the input manager, the runner, its transform and the spectator object.
 */
using System.Collections.Generic;
using Cinemachine;
using Deathrun;
using Deathrun.Network;
using Photon.Pun;
using UnityEngine;

// The networked player prefab "NetworkPlayer" and the runner's animator controller.
public static class PlayerPrefab
{
    public static RuntimeAnimatorController Controller()
    {
        return EngineHost.Asset<RuntimeAnimatorController>(() =>
        {
            var locomotion = new AnimatorState { Name = "Locomotion", Loop = true };
            var resetInteracting = ScriptableObject.CreateInstance<ResetBool>();
            resetInteracting.isInteractingBool = "isInteracting";
            // Locomotion carries a ResetBool given the bool name isInteracting, and Jump carries a
            // ResetIsJumping. Wave has no behaviour.
            locomotion.Behaviours.Add(resetInteracting);
            var jump = new AnimatorState { Name = "Jump", Loop = true };
            jump.Behaviours.Add(ScriptableObject.CreateInstance<ResetIsJumping>());
            var controller = new AnimatorController { name = "Runner" };
            controller.States.AddRange(new[] { locomotion, jump, new AnimatorState { Name = "Wave", Loop = true } });
            // Each of Jump and Wave is entered from Locomotion on its bool and left again when
            // that same bool is false.
            controller.Transitions.AddRange(new[]
            {
                new AnimatorTransition { From = "Locomotion", To = "Jump", Bool = "isJumping" },
                new AnimatorTransition { From = "Jump", To = "Locomotion", Bool = "isJumping", BoolValue = false },
                new AnimatorTransition { From = "Locomotion", To = "Wave", Bool = "isWaving" },
                new AnimatorTransition { From = "Wave", To = "Locomotion", Bool = "isWaving", BoolValue = false }
            });
            return controller;
        });
    }

    public static GameObject Build()
    {
        var root = Assets.Go("NetworkPlayer");
        // The root's view is given no observed components here.
        root.AddComponent<PhotonView>();
        var player = root.AddComponent<NetworkPlayer>();
        player.explosion = Assets.Sound(root, "explosion");

        // The runner stands on its origin; layer 3 keeps it out of its own ground ray.
        var runner = Assets.Go("Runner", root);
        runner.tag = "Player";
        runner.layer = 3;
        runner.AddComponent<Rigidbody>();
        // The capsule's centre at y 1 lies above the origin that the runner stands on.
        runner.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
        runner.Get<Animator>().runtimeAnimatorController = Assets.RunnerController;
        runner.Get<AnimatorManager>();
        runner.Get<PlayerManager>();
        var inputs = runner.Get<RunnerInputManager>();
        var locomotion = runner.Get<PlayerLocomotion>();
        var interaction = runner.Get<WorldInteraction>();
        var faces = runner.AddComponent<Faces>();
        runner.AddComponent<PlayerColor>();
        var sounds = runner.AddComponent<RigidbodySound>();
        // The same AudioSource is shared by RigidbodySound and NetworkPlayer.
        sounds.movementBase = player.movementBase = Assets.Sound(runner, "movementBase", true);
        sounds.jump = Assets.Sound(runner, "jetpack", true);
        // The runner's own view streams its transform through the PhotonTransformView.
        runner.AddComponent<PhotonView>().ObservedComponents = new List<Component> { runner.AddComponent<PhotonTransformView>() };

        locomotion.raycaster = Child("Raycaster", runner, 0, 0.5f, 0).transform;
        var wheel = Child("WheelCollider", runner, 0, 0.3f, 0).AddComponent<WheelCollider>();
        // A centre at y 0.3 and a radius of 0.3 put the wheel's lowest point at y 0, the runner's
        // origin.
        wheel.radius = 0.3f;
        locomotion.wheelCollider = wheel;
        locomotion.wheelConstruct = Child("WheelConstruct", runner, 0, 0.3f, 0).transform;
        // The wheel is a child of WheelConstruct, so it moves with it.
        locomotion.wheel = Child("Wheel", locomotion.wheelConstruct.gameObject).transform;

        var pickup = Child("PickupTrigger", runner).AddComponent<SphereCollider>();
        pickup.isTrigger = true;
        pickup.radius = 1;
        // A sphere of radius 1 around y 1, the same height as the capsule's centre.
        pickup.center = new Vector3(0, 1, 0);
        // The carry point is 1 unit up and 0.8 units in front of the runner's origin.
        interaction.SetField("carryPosition", Child("CarryPosition", runner, 0, 1, 0.8f).transform);
        var carryEffect = Child("CarryEffect", runner);
        carryEffect.SetActive(false);
        interaction.SetField("carryEffect", carryEffect);
        interaction.SetField("throwLineRenderer", Child("ThrowLine", runner).AddComponent<LineRenderer>());

        var body = Child("Body", runner).AddComponent<SkinnedMeshRenderer>();
        body.sharedMaterials = new[] { Assets.Material("RunnerBody"), Assets.Material("RunnerFace") };
        faces.faceRenderer = body;
        // Four face textures in the order neutral, happy, oh no, dead.
        faces.faceTextures = new[] { Assets.Texture("FaceNeutral"), Assets.Texture("FaceHappy"), Assets.Texture("FaceOhno"), Assets.Texture("FaceDead") };

        // The jetpack glow: flame, sparks and the light on the ground below.
        var jetpack = Child("Jetpack", runner, 0, 1, -0.4f);
        var vfx = jetpack.AddComponent<PlayerVFXManager>();
        vfx.SetField("vfx", jetpack.AddComponent<ParticleSystem>());
        vfx.SetField("vfxParticles", Child("JetpackSparks", jetpack).AddComponent<ParticleSystem>());
        vfx.SetField("bottomLight", Child("JetpackLight", jetpack).AddComponent<Light>());
        vfx.SetField("vfxRayCastPosition", Child("GlowRay", runner, 0, 0.05f, 0).transform);
        // Channels above 1 give colours brighter than plain white.
        vfx.fullPowerColor = new Color(4, 1.5f, 0.2f);
        vfx.particlePowerColor = new Color(3, 1, 0.1f);

        var runnerCam = Assets.Go("RunnerCam", root, 0, 3, -6).AddComponent<CinemachineFreeLook>();
        runnerCam.Priority = 0;
        runnerCam.Follow = runnerCam.LookAt = runner.transform;
        runnerCam.gameObject.AddComponent<CinemachineInputProvider>().XYAxis = Assets.MouseLook;

        var spectator = Assets.Go("SpectatorCam", root);
        var spectatorCam = spectator.AddComponent<SpectatorCam>();
        spectatorCam.spectatorCam = spectator.AddComponent<CinemachineFreeLook>();
        // Priority 150 is above the runner and builder cameras at 0, so the spectator camera takes
        // over once its object is active. It starts inactive.
        spectatorCam.spectatorCam.Priority = 150;
        spectator.AddComponent<CinemachineInputProvider>().XYAxis = Assets.MouseLook;
        spectator.SetActive(false);

        player.inputManager = inputs;
        player.runner = runner;
        player.runnerTransform = runner.transform;
        player.spectatorCam = spectator;
        return root;
    }

    private static GameObject Child(string name, GameObject parent, float x = 0, float y = 0, float z = 0)
    {
        var go = Assets.Go(name, parent, x, y, z);
        // Every child made here goes on layer 3. The two camera objects are made with Assets.Go
        // directly and do not get this layer.
        go.layer = 3;
        return go;
    }
}
