/*
 * Builds the lobby at runtime. It creates five spawn points with a teleporter pad in front of
 * each, a floor, a LobbyManager that holds the pads in index order, and a UI whose UILobby is
 * streamed by a PhotonView with the fixed id 1. It also adds chat, particles, music and the
 * camera. Both lists on the manager start empty, and only the teleporter list is filled here.
 */
using System.Collections.Generic;
using Cinemachine;
using Deathrun;
using Deathrun.Audio;
using Deathrun.Data;
using Deathrun.Game;
using Deathrun.Network;
using Deathrun.UI;
using Photon.Pun;
using UnityEngine;

// The lobby "LobbyShip": spawn points, floor, the five teleporter pads, the lobby texts on a scene
// view, the chat log, music and the camera bound to the local runner.
public static class LobbyScene
{
    public static void Build()
    {
        var spawnPoints = Assets.Go("SpawnPoints").AddComponent<SpawnPoints>();
        spawnPoints.spawnPoints = new Transform[5];
        for (var i = 0; i < 5; i++)
        {
            // x = i·3 - 6 gives -6, -3, 0, 3 and 6, all at z 0.
            var point = Assets.Go("SpawnPoint" + (i + 1), spawnPoints.gameObject, i * 3 - 6, 0, 0);
            point.AddComponent<SpawnPoint>();
            spawnPoints.spawnPoints[i] = point.transform;
        }

        var floor = Assets.Go("Floor", null, 0, -0.5f, 5);
        // 30 by 30 centred at z 5 with its top at y 0, covering x -15 to 15 and z -10 to 20. That
        // holds the spawn points at z 0 and the pads at z 4.
        floor.AddComponent<BoxCollider>().size = new Vector3(30, 1, 30);
        floor.AddComponent<MeshRenderer>().sharedMaterial = Assets.Material("Floor");
        floor.AddComponent<MeshFilter>();
        // This floor gets only two of the level's three floor meshes.
        floor.AddComponent<FloorTileRandomizer>().floorMeshes = new[] { new Mesh { name = "FloorA" }, new Mesh { name = "FloorB" } };

        // A pad 4 m ahead of each spawn point, 3 m apart (no runner stands on two); the first one
        // makes its player the runner.
        var lobby = Assets.Go("LobbyManager");
        var lobbyManager = lobby.AddComponent<LobbyManager>();
        lobbyManager.teleporter = new List<Teleporter>();
        lobbyManager.readyPlayers = new List<NetworkPlayer>();
        var off = Assets.Material("LampOff");
        var on = Assets.Material("LampOn");
        for (var i = 0; i < 5; i++)
        {
            // Each pad shares the x of spawn point i and stands at z 4.
            var pad = Assets.Go("Teleporter" + (i + 1), lobby, i * 3 - 6, 0, 4);
            var area = pad.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(1.8f, 2, 1.8f);
            // The trigger spans y 0 to 2. Pads 3 units apart leave 3 - 1.8 = 1.2 units between
            // neighbouring triggers.
            area.center = new Vector3(0, 1, 0);
            var teleporter = pad.AddComponent<Teleporter>();
            teleporter.offMat = off;
            teleporter.onMat = on;
            var lamp = Assets.Go("Lamp", pad, 0, 2.5f, 0);
            teleporter.statusLamp = lamp.AddComponent<MeshRenderer>();
            // The lamp starts with the same off material that is stored as offMat.
            teleporter.statusLamp.sharedMaterial = off;
            teleporter.lightErrorGlitch = lamp.AddComponent<LightErrorGlitch>();
            var beam = Assets.Go("Beam", pad).AddComponent<MeshRenderer>();
            beam.sharedMaterial = Assets.Material("TeleportRim");
            teleporter.teleportMat = beam;
            teleporter.teleport = Assets.Sound(pad, "teleport");
            teleporter.willBeType = i == 0 ? PlayerType.Runner : PlayerType.Builder;
            // Teleporters are added in index order, so element 0 of the list is the runner pad.
            lobbyManager.teleporter.Add(teleporter);
        }

        var ui = Assets.Ui("LobbyUI");
        var view = ui.AddComponent<PhotonView>();
        // A fixed id set by hand. The level counts its scene ids from 2.
        view.ViewID = 1;
        var uiLobby = ui.AddComponent<UILobby>();
        view.ObservedComponents = new List<Component> { uiLobby };
        uiLobby.lobbyManager = lobbyManager;
        uiLobby.text = Assets.Text(ui, "LobbyStatus");
        uiLobby.playerCounter = Assets.Text(ui, "ReadyCount");
        uiLobby.lobbyCode = Assets.Text(ui, "RoomCode");
        var copy = Assets.Button(ui, "Copy", "Kopieren", uiLobby.CopyToClipboard);
        // The copy button's text is taken from the UIButton that Assets.Button puts on the button.
        uiLobby.copyButtonText = copy.GetComponent<UIButton>().buttonText;
        uiLobby.timerSound = Assets.Sound(ui, "countdown");
        var chat = Assets.Ui("ChatLog", ui).AddComponent<ChatLog>();
        chat.textField = Assets.Text(chat.gameObject, "ChatText");

        var sparkles = Assets.Go("Sparkles", null, 0, 3, 8);
        sparkles.AddComponent<ParticleSystem>();
        sparkles.AddComponent<ParticleSystemPauseImmediately>();

        Assets.Go("Music").AddComponent<PlayLoop>().loopSound = "lobbyLoop";

        // Far behind the spawn points, so that forward (W) leads each runner onto its own pad.
        var camera = Assets.Go("Main Camera", null, 0, 15, -60);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // The virtual camera sits at the main camera's position, (0, 15, -60).
        Assets.Go("LobbyCam", null, 0, 15, -60).AddComponent<CinemachineVirtualCamera>().gameObject.AddComponent<CamSelector>();
    }
}
