/*
 * Builds the level at runtime in a fixed order and wires each component's fields directly. Build
 * is the only entry point. It creates the cameras and music, then calls Course for the static
 * floor and water. It then places the spawn points, barricade, timer, room data and trap grid,
 * then the MacGuffin and the goal and reset zones. Ui comes last and receives the trap grid,
 * timer, room data and MacGuffin that its panels link to. The only shared state is _nextViewId:
 * each View call takes the next scene view id, so the order of those calls fixes which object gets
 * which id.
 */
using System.Collections.Generic;
using Deathrun;
using Deathrun.Audio;
using Deathrun.Game;
using Deathrun.MapGrid;
using Deathrun.UI;
using Cinemachine;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The level "Level1": a course along z from 0 to 100 (start, barricade, MacGuffin, trap grid, goal),
// the builder's camera, the round's networked objects and the runner's, builder's and round end UI.
public static class LevelScene
{
    // The builder's view: straight down from 30 units, screen right = +z, screen up = -x, and a
    // vertical field of view whose half-angle has tangent 0.5, so 36 pixels are one unit on the floor.
    public static readonly Vector3 CameraPosition = new Vector3(0, 30, 50);
    public static readonly Quaternion CameraRotation = Quaternion.Euler(90, -90, 0);
    /// <summary>
    /// This is twice the angle whose tangent is 0.5, about 2 × 26.57 degrees. At 30 units up the
    /// view spans 2 × 30 × 0.5 = 30 floor units vertically, and at 36 pixels a unit that is 1080
    /// pixels of screen height.
    /// </summary>
    public const float FieldOfView = 53.130102f;

    // The grid: 5 tiles across (x), 10 along the course (z), 4 units each; tile (0,0) at x -8, z 32.
    public static readonly Vector3 GridPosition = new Vector3(-8, 0, 32);
    /// <summary>
    /// With a 5 by 10 grid, these two values put the tiles at x -8, -4, 0, 4, 8 and at z 32 to 68
    /// in steps of 4. The grass positions in Build repeat this arithmetic by hand, so both must
    /// change together.
    /// </summary>
    public const float TileSize = 4;

    /// <summary>
    /// Scene view ids for this level. Build resets the counter to 2, so every build hands out the
    /// same ids: builder camera 2, build timer 3, room data 4, trap grid 5, MacGuffin 6. Each
    /// client builds its own copy of the scene, and Photon pairs scene views across clients by id.
    /// </summary>
    private static int _nextViewId;

    public static void Build()
    {
        _nextViewId = 2;
        var camera = Assets.Go("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = CameraPosition;
        camera.transform.rotation = CameraRotation;
        camera.AddComponent<Camera>().fieldOfView = FieldOfView;

        // A virtual camera at the same pose as the main camera, with priority 0. It is driven by
        // BuilderCamController, which View also lists as the view's observed component.
        var builderCam = Assets.Go("BuilderCam");
        builderCam.transform.position = CameraPosition;
        builderCam.transform.rotation = CameraRotation;
        var controller = builderCam.AddComponent<BuilderCamController>();
        controller.builderCam = builderCam.AddComponent<CinemachineVirtualCamera>();
        controller.builderCam.Priority = 0;
        View(builderCam, controller);

        var music = Assets.Go("Music").AddComponent<PlayIntroLoop>();
        music.introSound = "levelIntro";
        music.loopSound = "levelLoop";
        music.playOnAwake = true;

        // Course creates no PhotonView, so calling it here does not shift any view id.
        Course();
        var spawns = Assets.Go("SpawnPoints").AddComponent<SpawnPoints>();
        spawns.spawnPoints = new Transform[5];
        for (var i = 0; i < 5; i++)
        {
            // Integer division places the points outward from the middle. i = 0..4 give x = 3·0 =
            // 0, -3·1 = -3, 3·1 = 3, -3·2 = -6 and 3·2 = 6, all at z 2, between the course start
            // and the barricade at z 6.
            spawns.spawnPoints[i] = Assets.Go("SpawnPoint" + (i + 1), spawns.gameObject, (i % 2 == 1 ? -3 : 3) * ((i + 1) / 2), 0, 2).transform;
            spawns.spawnPoints[i].gameObject.AddComponent<SpawnPoint>();
        }

        var barricade = Assets.Go("StartBarricade", null, 0, 0, 6);
        barricade.AddComponent<StartBarricade>();
        // A centre at y 2.5 and a height of 5 put the bottom of the box on the floor top at y 0.
        // Its width of 20 matches the course slab.
        TrapPrefabs.Box(barricade, new Vector3(0, 2.5f, 0), new Vector3(20, 5, 1));
        var timer = Assets.Go("BuildTimer").AddComponent<BuildTimer>();
        timer.barricade = barricade;
        timer.timerSound = Assets.Sound(timer.gameObject, "timer");
        // The timer component is the observed component of this view. RoomData's view is given no
        // observed component here.
        View(timer.gameObject, timer);
        var roomData = Assets.Go("RoomData").AddComponent<RoomData>();
        View(roomData.gameObject);

        var grid = Assets.Go("TrapGrid");
        grid.transform.position = GridPosition;
        // Scaling by TileSize makes one local unit of the grid object one 4-unit tile in the
        // world.
        grid.transform.localScale = Vector3.one * TileSize;
        var trapGrid = grid.AddComponent<TrapGrid>();
        grid.AddComponent<PreviewRenderer>().previewMat = TrapPrefabs.PreviewMaterial;
        View(grid);
        trapGrid.mapImage = MapImage();
        trapGrid.tilePrefab = TrapPrefabs.Tile;
        trapGrid.trapCollection = TrapPrefabs.Collection;
        // Decoration on two tiles, cleared by the kill zone of a trap placed over it.
        foreach (var tile in new[] { new Vector2Int(1, 2), new Vector2Int(3, 6) })
        {
            // Tile (1, 2) lands at x = -8 + 4 = -4, z = 32 + 8 = 40. Tile (3, 6) lands at x = 4, z
            // = 56.
            var grass = Assets.Go("Grass", null, -8 + 4 * tile.x, 0, 32 + 4 * tile.y);
            grass.tag = "Decoration";
            // A 1 by 0.5 by 1 box centred at y 0.25, so it rests on the floor inside its 4-unit
            // tile.
            TrapPrefabs.Box(grass, new Vector3(0, 0.25f, 0), new Vector3(1, 0.5f, 1), true);
        }

        var macGuffin = MacGuffin();
        var goal = Assets.Go("GoalZone", null, 0, 0, 96);
        // Spans z 92 to 100 and y 0 to 4. Its width of 24 reaches 2 units past each side of the
        // 20-wide course.
        TrapPrefabs.Box(goal, new Vector3(0, 2, 0), new Vector3(24, 4, 8), true);
        goal.AddComponent<CarryableGoalZone>();
        var reset = Assets.Go("ResetZone", null, 0, -11, 50);
        // Spans y -12 to -10 over 200 by 300 units around the course centre at z 50, so it sits in
        // the lower half of the water zone.
        TrapPrefabs.Box(reset, Vector3.zero, new Vector3(200, 2, 300), true);
        // The reset point is at (0, 1, 12), one unit above the MacGuffin's start point (0, 0.15,
        // 12).
        reset.AddComponent<CarryableResetZone>().SetField("resetPosition", Assets.Go("MacGuffinReset", null, 0, 1, 12).transform);

        // Ui needs the four objects built above and creates no PhotonView of its own.
        Ui(trapGrid, timer, roomData, macGuffin);
    }

    // A scene PhotonView with the next scene id, streaming the given components.
    private static PhotonView View(GameObject go, params Component[] observed)
    {
        // Takes and advances _nextViewId, so the order of calls decides each object's id.
        var view = go.AddComponent<PhotonView>();
        view.ViewID = _nextViewId++;
        // The params array is copied into a new list, so later additions to ObservedComponents, as
        // in MacGuffin, go to the view's own list.
        view.ObservedComponents = new List<Component>(observed);
        return view;
    }

    // Map image of the grid, one pixel a tile: dark pixels are buildable, white ones (tiles (4,0)
    // and (0,9)) are not.
    private static Texture2D MapImage()
    {
        // Pixel (x, y) stands for tile (x, y), with x across the course and y along it.
        var image = Assets.Texture("Level1Map", 5, 10);
        for (var x = 0; x < 5; x++)
        {
            for (var y = 0; y < 10; y++)
            {
                // Traced through GridPosition and TileSize, the two white pixels are the tile at x
                // = -8 + 16 = 8, z 32 and the tile at x -8, z = 32 + 36 = 68.
                image.SetPixel(x, y, (x == 4 && y == 0) || (x == 0 && y == 9) ? Color.white : Color.black);
            }
        }

        // SetPixel changes only the texture's CPU copy; Apply uploads the changes.
        image.Apply();
        return image;
    }

    private static void Course()
    {
        var course = Assets.Go("Course");
        // A 20 by 110 slab centred at z 50 with its top at y 0. It covers z -5 to 105, past both
        // ends of the 0 to 100 course.
        TrapPrefabs.Box(course, new Vector3(0, -0.5f, 50), new Vector3(20, 1, 110));
        var meshes = new[] { new Mesh { name = "FloorA" }, new Mesh { name = "FloorB" }, new Mesh { name = "FloorC" } };
        // Places the floor tiles at z 10, 30, 50, 70 and 90. Every randomizer gets the same array
        // of three Mesh objects.
        for (var z = 0; z < 100; z += 20)
        {
            var tile = TrapPrefabs.Model(course, "FloorTile", "Floor", 0, 0, z + 10);
            tile.gameObject.AddComponent<FloorTileRandomizer>().floorMeshes = meshes;
        }

        // At x 14 the windmill stands outside the course, whose edge is at x 10. It turns at
        // rotationSpeed 45.
        TrapPrefabs.Model(course, "Windmill", "Wood", 14, 3, 50).gameObject.AddComponent<Rotate>().rotationSpeed = 45;
        var sparks = Assets.Go("Sparks", course, 12, 1, 96);
        sparks.AddComponent<ParticleSystem>();
        sparks.AddComponent<ParticleSystemPauseImmediately>();
        // Water around the course: a basic trap whose kill zone drowns runners, above a seabed
        // that stops the fall; the MacGuffin's reset zone lies in it.
        var water = Assets.Go("Water", null, 0, -10, 50);
        water.AddComponent<BasicTrap>();
        var zone = Assets.Go("WaterZone", water);
        // With its centre at y -10 and a height of 4, the zone spans y -12 to -8.
        TrapPrefabs.Box(zone, Vector3.zero, new Vector3(200, 4, 300), true);
        // Kinematic, so the zone's rigidbody is not moved by gravity or collisions.
        zone.AddComponent<Rigidbody>().isKinematic = true;
        zone.AddComponent<TrapKillZone>();
        zone.AddComponent<Watersplash>().splash = Assets.Sound(zone, "splash");
        // The seabed spans y -15 to -13, one unit below the bottom of the water zone.
        TrapPrefabs.Box(Assets.Go("Seabed", null, 0, -14, 50), Vector3.zero, new Vector3(200, 2, 300));
    }

    private static MacGuffinBehaviour MacGuffin()
    {
        // y 0.15 is half the 0.3 box, so the MacGuffin rests on the floor at z 12, between the
        // barricade at z 6 and the grid from z 32.
        var go = Assets.Go("MacGuffin", null, 0, 0.15f, 12);
        var body = go.AddComponent<Rigidbody>();
        // Small enough to stay clear of its carrier's body at the carry point.
        TrapPrefabs.Box(go, Vector3.zero, Vector3.one * 0.3f);
        var transformView = go.AddComponent<PhotonTransformView>();
        // View is called with no observed components, so the list starts empty. The behaviour is
        // added before the transform view, and Photon serializes observed components in list
        // order, so every client must keep this order.
        var view = View(go);
        var macGuffin = go.AddComponent<MacGuffinBehaviour>();
        view.ObservedComponents.Add(macGuffin);
        view.ObservedComponents.Add(transformView);
        // Full health shows the first model, the lowest band the last.
        var models = new[]
        {
            TrapPrefabs.Model(go, "MacGuffinIntact", "MacGuffin").gameObject,
            TrapPrefabs.Model(go, "MacGuffinDented", "MacGuffin").gameObject,
            TrapPrefabs.Model(go, "MacGuffinCracked", "MacGuffin").gameObject
        };
        var broken = TrapPrefabs.Model(go, "MacGuffinBroken", "MacGuffin").gameObject;
        // The broken model starts hidden, next to the three damage models.
        broken.SetActive(false);
        macGuffin.SetField("forceRigidbody", body);
        macGuffin.SetField("takeImpactDamage", true);
        // minDamageSpeed is set together with takeImpactDamage on the same behaviour.
        macGuffin.SetField("minDamageSpeed", 6f);
        macGuffin.SetField("damageModels", models);
        macGuffin.SetField("brokenModel", broken);
        macGuffin.SetField("damageParticles", Assets.Go("DamageParticles", go).AddComponent<ParticleSystem>());
        macGuffin.SetField("breakParticles", Assets.Go("BreakParticles", go).AddComponent<ParticleSystem>());
        macGuffin.macGuffinHit = Assets.Sound(go, "macGuffinHit");
        macGuffin.macGuffinPickup = Assets.Sound(go, "macGuffinPickup");
        macGuffin.macGuffinBroken = Assets.Sound(go, "macGuffinBroken");
        return macGuffin;
    }

    private static void Ui(TrapGrid trapGrid, BuildTimer timer, RoomData roomData, MacGuffinBehaviour macGuffin)
    {
        // Built first, so its Start shows the panels of the local role before the others start.
        var ui = Assets.Ui("UI");
        var manager = ui.AddComponent<UIManager>();
        manager.trapCollection = TrapPrefabs.Collection;
        manager.uiItemPrefab = TrapPrefabs.PaletteItem;
        manager.deadPanel = Assets.Ui("DeadPanel", ui);
        manager.deadPanel.AddComponent<CanvasGroup>();
        manager.deadPanel.AddComponent<UIDeadPanel>().currentPlayer = Assets.Text(manager.deadPanel, "Watching");
        manager.deadPanel.SetActive(false);

        var runner = Assets.Ui("UIRunner");
        manager.runnerUI = runner;
        // The runner panel's timer object is stored in runnnerTimer. The building panel's timer
        // created further down is not stored on the manager.
        manager.runnnerTimer = Timer(runner, timer);
        manager.runnerRound = Assets.Ui("Round", runner);
        // The runner's score label goes under its Round object, while the builder's label goes
        // straight under the builder panel.
        Score(manager.runnerRound, roomData);
        // Each role panel gets its own Map, and both follow the same MacGuffin.
        Map(runner, macGuffin);
        var throwUi = Assets.Ui("Throw", runner).AddComponent<UIThrow>();
        throwUi.throwUI = throwUi.gameObject.AddComponent<CanvasGroup>();
        throwUi.fill = Assets.Ui("ThrowFill", throwUi.gameObject).AddComponent<Image>();
        throwUi.chargeSound = Assets.Sound(throwUi.gameObject, "throwCharge", true);
        throwUi.throwSound = Assets.Sound(throwUi.gameObject, "throw");
        var fuel = Assets.Ui("Fuel", runner).AddComponent<UIFuel>();
        fuel.fuelUI = fuel.gameObject.AddComponent<CanvasGroup>();
        // The cast requires Assets.Ui to give its objects a RectTransform; any other transform
        // would throw here.
        fuel.bar = (RectTransform) Assets.Ui("FuelBar", fuel.gameObject).transform;

        var builder = Assets.Ui("UIBuilder");
        manager.builderUI = builder;
        Map(builder, macGuffin);
        Score(builder, roomData);
        var hide = Assets.Ui("HideUFO", builder);
        var hideButton = hide.AddComponent<Button>();
        var ufoHide = hide.AddComponent<UIUFOHide>();
        ufoHide.background = Assets.Ui("HideUFOFill", hide).AddComponent<Image>();
        ufoHide.icon = Assets.Ui("HideUFOIcon", hide).AddComponent<Image>();
        ufoHide.activeTime = 5;
        ufoHide.reloadTime = 10;
        // The listener is added at runtime, so the button calls HideUFO on the UIUFOHide on the
        // same object.
        hideButton.onClick.AddListener(ufoHide.HideUFO);

        var building = Assets.Ui("UIBuilding");
        manager.buildingUI = building;
        Timer(building, timer);
        var menu = Assets.Ui("BuildingMenu", building);
        menu.AddComponent<CanvasGroup>();
        var buildingMenu = menu.AddComponent<UIBuildingMenu>();
        buildingMenu.trapGrid = trapGrid;
        buildingMenu.trapMenu = Assets.Ui("TrapMenu", menu);
        buildingMenu.buttonIdle = Assets.Sprite("trapButtonIdle");
        buildingMenu.buttonHover = Assets.Sprite("trapButtonHover");
        buildingMenu.buttonActive = Assets.Sprite("trapButtonActive");
        // Grid and menu now refer to each other, and the menu gets the grid before the scene runs.
        trapGrid.uiBuildingMenu = buildingMenu;

        // The round end UI gets its own root and is not one of the role panels held by the
        // manager.
        RoundEnd(roomData);
    }

    private static GameObject Timer(GameObject parent, BuildTimer buildTimer)
    {
        var go = Assets.Ui("Timer", parent);
        var timer = go.AddComponent<UITimer>();
        timer.buildTimer = buildTimer;
        timer.title = Assets.Text(go, "TimerTitle", "Bauzeit");
        timer.timer = Assets.Text(go, "TimerText");
        return go;
    }

    private static void Score(GameObject parent, RoomData roomData)
    {
        // "0:0" is the label's text until RoundUpdater changes it from the room data.
        var label = Assets.Text(parent, "Score", "0:0");
        label.gameObject.AddComponent<RoundUpdater>().roomData = roomData;
    }

    // Progress map: UFO slider (the builder camera's place), the runners' markers and the MacGuffin's.
    private static void Map(GameObject parent, MacGuffinBehaviour macGuffin)
    {
        var go = Assets.Ui("Map", parent);
        var map = go.AddComponent<UIMapProgress>();
        var ufo = Assets.Ui("UFO", go);
        map.ufo = ufo.AddComponent<Slider>();
        ufo.AddComponent<CanvasGroup>();
        map.runnerParent = Assets.Ui("Runners", go);
        map.runnerPrefab = TrapPrefabs.MapRunner;
        var marker = Assets.Ui("MacGuffinMarker", go);
        marker.AddComponent<CanvasGroup>();
        var mapMacGuffin = marker.AddComponent<UIMapMacGuffin>();
        mapMacGuffin.slider = marker.AddComponent<Slider>();
        mapMacGuffin.macGuffin = macGuffin;
        mapMacGuffin.carryPosition = 30;
        mapMacGuffin.groundPosition = 0;
    }

    private static void RoundEnd(RoomData roomData)
    {
        var go = Assets.Ui("UIRoundEnd");
        var roundEnd = go.AddComponent<UIRoundEnd>();
        roundEnd.roomData = roomData;
        roundEnd.roundEnd = Assets.Ui("RoundEnd", go);
        roundEnd.roundEnd.AddComponent<CanvasGroup>();
        roundEnd.itemMessage = Assets.Text(roundEnd.roundEnd, "RoundMessage");
        // The four score numbers are stored as GameObjects rather than as text components.
        roundEnd.runnerNumberTop = Assets.Text(roundEnd.roundEnd, "RunnerScoreTop", "0").gameObject;
        roundEnd.runnerNumberBottom = Assets.Text(roundEnd.roundEnd, "RunnerScoreBottom", "0").gameObject;
        roundEnd.builderNumberTop = Assets.Text(roundEnd.roundEnd, "BuilderScoreTop", "0").gameObject;
        roundEnd.builderNumberBottom = Assets.Text(roundEnd.roundEnd, "BuilderScoreBottom", "0").gameObject;
        roundEnd.gameEnd = Assets.Ui("GameEnd", go);
        roundEnd.gameEnd.AddComponent<CanvasGroup>();
        roundEnd.runnerWin = Assets.Text(roundEnd.gameEnd, "RunnerWin", "Die Läufer gewinnen!").gameObject;
        roundEnd.builderWin = Assets.Text(roundEnd.gameEnd, "BuilderWin", "Die Erbauer gewinnen!").gameObject;
        roundEnd.finalScore = Assets.Text(roundEnd.gameEnd, "FinalScore");
        // The leave button calls LeaveRoom on the same UIRoundEnd.
        Assets.Button(roundEnd.gameEnd, "LeaveButton", "VERLASSEN", roundEnd.LeaveRoom);
        roundEnd.roundEndFadeIn = Assets.Sound(go, "roundEndIn");
        roundEnd.roundEndFadeOut = Assets.Sound(go, "roundEndOut");
        roundEnd.pointAdded = Assets.Sound(go, "pointAdded");
        roundEnd.gameEndFanfare = Assets.Sound(go, "fanfare");
    }
}
