/*
 * Build stores the level's prefab assets in static fields: a preview material, a shared trap
 * animator controller, the grid tile, a TrapCollection of three trap entries, the building menu's
 * palette item and the map runner marker. Each trap prefab starts from Trap, which adds TrapInfo,
 * a floor-level solid box over its tiles, a model and a hidden outline. Spikes then get a kill
 * zone only; flame and pusher also go through Dynamic, which adds an Animator with the shared
 * controller and a DynamicTrap whose private fields are set by reflection. The controller is
 * assigned in Build before any trap prefab is built, because Dynamic reads it. Part keeps each
 * child on its parent's layer.
 */
using System.Collections.Generic;
using Deathrun;
using Deathrun.Data;
using Deathrun.MapGrid;
using UnityEngine;
using UnityEngine.UI;

// The level's prefab assets: the grid tile, the traps (on layer 8, one grid tile = one unit before
// the grid's scale), the TrapCollection, the building menu's palette item and the map marker.
public static class TrapPrefabs
{
    /// <summary>
    /// The tile root uses layer 7 and trap roots use 8; children made through Part take on the same
    /// layer.
    /// </summary>
    public const int GridLayer = 7;
    public const int TrapLayer = 8;

    public static GameObject Tile;
    public static TrapCollection Collection;
    public static GameObject PaletteItem;
    public static GameObject MapRunner;
    public static Material PreviewMaterial;
    /// <summary>
    /// One controller shared by every dynamic trap's Animator; it is null until Build assigns it.
    /// </summary>
    private static RuntimeAnimatorController _trapController;

    public static void Build()
    {
        PreviewMaterial = Assets.Material("Preview");
        // Default loops until the "Triggered" trigger, Triggered lasts 1 second and moves to
        // Cooldown through a transition with no trigger set, and Cooldown loops until
        // "CooldownOver".
        _trapController = EngineHost.Asset<RuntimeAnimatorController>(() => new AnimatorController
        {
            DefaultState = "Default",
            States =
            {
                new AnimatorState { Name = "Default", Loop = true },
                new AnimatorState { Name = "Triggered", Length = 1f },
                new AnimatorState { Name = "Cooldown", Loop = true }
            },
            Transitions =
            {
                new AnimatorTransition { From = "Default", To = "Triggered", Trigger = "Triggered" },
                new AnimatorTransition { From = "Triggered", To = "Cooldown" },
                new AnimatorTransition { From = "Cooldown", To = "Default", Trigger = "CooldownOver" }
            }
        });
        Tile = EngineHost.Asset(BuildTile);
        Collection = EngineHost.Asset(() =>
        {
            var collection = ScriptableObject.CreateInstance<TrapCollection>();
            collection.name = "TrapCollection";
            // The active and linkable flags match each prefab's Dynamic call: the flame is
            // interactable and linked, the pusher is neither, and the spikes have no DynamicTrap
            // at all.
            collection.trapList = new List<TrapCollection.Trap>
            {
                Entry("Stacheln", EngineHost.Asset(BuildSpikes), false, false, 20, 3),
                Entry("Feuerfalle", EngineHost.Asset(BuildFlame), true, true, 15, 4),
                Entry("Schleuder", EngineHost.Asset(BuildPusher), false, false, 25, 2)
            };
            return collection;
        });
        PaletteItem = EngineHost.Asset(BuildPaletteItem);
        MapRunner = EngineHost.Asset(BuildMapRunner);
    }

    private static TrapCollection.Trap Entry(string name, GameObject prefab, bool active, bool linkable, int value, int probability)
    {
        // The icon is a blank 4x4 texture named from the prefab, not the entry, so the spikes get
        // "SpikesIcon".
        return new TrapCollection.Trap
        {
            name = name, prefab = prefab, icon = Assets.Texture(prefab.name + "Icon"), active = active,
            linkable = linkable, value = value, probability = probability
        };
    }

    // An object on the parent's layer.
    public static GameObject Part(string name, GameObject parent, float x = 0, float y = 0, float z = 0)
    {
        var go = Assets.Go(name, parent, x, y, z);
        // With no parent the object goes on layer 0.
        go.layer = parent ? parent.layer : 0;
        return go;
    }

    public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        // Each call adds another collider, so the pusher's root ends up with two: the solid base
        // and its trigger sensor.
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    public static MeshRenderer Model(GameObject parent, string name, string material, float x = 0, float y = 0, float z = 0)
    {
        var go = Part(name, parent, x, y, z);
        // A new, empty mesh named after the object, and a new material for each model, since
        // Assets.Material does not cache.
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
        var renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = Assets.Material(material);
        return renderer;
    }

    private static GameObject BuildTile()
    {
        // TileVisual, made through Part, inherits layer 7 from this root.
        var go = new GameObject("TrapTile") { layer = GridLayer };
        // The collider's top is the floor (y 0), where the builder's ray meets it.
        Box(go, new Vector3(0, -0.05f, 0), new Vector3(0.96f, 0.1f, 0.96f));
        var tile = go.AddComponent<TrapTile>();
        tile.tileRenderer = Model(go, "TileVisual", "TileIdle");
        // The same material object the renderer starts with, so switching back to deselectMat
        // restores the idle look.
        tile.deselectMat = tile.tileRenderer.sharedMaterial;
        tile.selectMat = Assets.Material("TileSelected");
        tile.highlightFreeMat = Assets.Material("TileFree");
        tile.highlightBlockMat = Assets.Material("TileBlocked");
        return go;
    }

    // The parts every trap has: TrapInfo, a floor-level solid base over its tiles (the builder's ray
    // target), a model and the outline that the builder sees.
    private static GameObject Trap(string name, params Vector2Int[] tiles)
    {
        var go = new GameObject(name) { layer = TrapLayer };
        var info = go.AddComponent<TrapInfo>();
        info.identifier = name;
        info.BlockedTiles = tiles;
        info.hideTiles = new Vector2Int[0];
        info.allowedOrientation = TrapInfo.Orientation.Both;
        // Only the number of tiles is used, not their coordinates, so the box, model and outline
        // assume that the tiles run from (0, 0) along +z one after another.
        var length = tiles.Length;
        // For the spikes' two tiles: centre z (2 - 1) * 0.5 = 0.5 and length 2 - 0.04 = 1.96, so
        // the box spans z -0.48 to 1.48.
        Box(go, new Vector3(0, -0.05f, (length - 1) * 0.5f), new Vector3(0.96f, 0.1f, length - 0.04f));
        Model(go, name + "Model", name, 0, 0, (length - 1) * 0.5f);
        info.outline = Part("Outline", go);
        var line = info.outline.AddComponent<LineRenderer>();
        line.sharedMaterial = Assets.Material("Outline");
        line.positionCount = 4;
        // Corners at the full tile edges, 0.05 above the floor; for two tiles, x from -0.5 to 0.5
        // and z from -0.5 to 1.5.
        line.SetPositions(new[]
        {
            new Vector3(-0.5f, 0.05f, -0.5f), new Vector3(0.5f, 0.05f, -0.5f),
            new Vector3(0.5f, 0.05f, length - 0.5f), new Vector3(-0.5f, 0.05f, length - 0.5f)
        });
        // Hidden when built.
        info.outline.SetActive(false);
        return go;
    }

    // A trigger that hands killables to the trap above it; it also clears decoration it touches.
    private static void KillZone(GameObject trap, Vector3 center, Vector3 size)
    {
        var zone = Part("KillZone", trap);
        Box(zone, center, size, true);
        // Unity reports trigger contacts only when at least one side has a Rigidbody; a kinematic
        // one lets the zone report them without physics moving it.
        zone.AddComponent<Rigidbody>().isKinematic = true;
        zone.AddComponent<TrapKillZone>();
        zone.AddComponent<TrapDecorationRemover>();
    }

    private static DynamicTrap Dynamic(GameObject go, float cooldown, bool interactable, bool linked, string sound)
    {
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = _trapController;
        var trap = go.AddComponent<DynamicTrap>();
        trap.cooldown = cooldown;
        // The trigger sound sits on its own child, with a clip cached under the given name, such
        // as "flame".
        trap.triggerSound = Assets.Sound(Part("TriggerSound", go), sound);
        // These go by private field names, so renaming a field in DynamicTrap breaks this when it
        // runs, not when it compiles.
        trap.SetField("trapAnimator", animator);
        trap.SetField("isInteractable", interactable);
        trap.SetField("triggerLinkedTraps", linked);
        trap.SetField("killOnlyWhileInTriggeredState", true);
        return trap;
    }

    // Basic trap, two tiles long: kills whoever is inside, all the time.
    private static GameObject BuildSpikes()
    {
        var go = Trap("Spikes", new Vector2Int(0, 0), new Vector2Int(0, 1));
        go.AddComponent<BasicTrap>();
        // Centre z 0.5 and length 1.9 cover both tiles; height 0.8 from y 0 reaches up to y 0.8.
        KillZone(go, new Vector3(0, 0.4f, 0.5f), new Vector3(0.9f, 0.8f, 1.9f));
        return go;
    }

    // Dynamic trap that the builder fires in the run; neighbouring flames link up.
    private static GameObject BuildFlame()
    {
        var go = Trap("Flame", new Vector2Int(0, 0));
        // A 10-second cooldown; interactable and linked, matching its collection entry.
        Dynamic(go, 10f, true, true, "flame");
        KillZone(go, new Vector3(0, 0.5f, 0), new Vector3(0.9f, 1f, 0.9f));
        return go;
    }

    // Touch trap: a runner entering its sensor fires it, and while it is triggered its paddle
    // knocks runners back along the arrow (towards the start when placed unrotated).
    private static GameObject BuildPusher()
    {
        var go = Trap("Pusher", new Vector2Int(0, 0));
        // A 1x1x1 trigger from y 0 to y 1 on the root, the sensor that a runner enters.
        Box(go, new Vector3(0, 0.5f, 0), new Vector3(1f, 1f, 1f), true);
        // A 3-second cooldown; neither interactable nor linked.
        var trap = Dynamic(go, 3f, false, false, "pusher");
        var arrow = Part("Direction", go, 0, 0.1f, 0);
        // Yaw 180 points forward along -z and pitch -20 tilts it up, so forward is about (0, 0.34,
        // -0.94).
        arrow.transform.localRotation = Quaternion.Euler(-20, 180, 0);
        arrow.AddComponent<SpriteRenderer>().enabled = false;
        arrow.AddComponent<TrapDirection>();
        var paddle = Part("Paddle", go);
        Box(paddle, new Vector3(0, 0.25f, 0), new Vector3(0.5f, 0.5f, 0.5f));
        var yeeter = paddle.AddComponent<Yeeter>();
        // The trap root's Animator, so the paddle reads the trap's Triggered state.
        yeeter.SetField("animator", go.GetComponent<Animator>());
        yeeter.SetField("yeetDirection", arrow.transform);
        yeeter.SetField("yeetPower", 10f);
        yeeter.SetField("yeetDuration", 1f);
        return go;
    }

    // One entry of the building menu: button (TrapButton), icon, marks, name and "n/max" counter.
    private static GameObject BuildPaletteItem()
    {
        var go = Assets.Ui("TrapItem");
        var item = go.AddComponent<UIBuildingMenuTrapItem>();
        // The CanvasGroup sits on the item's root and covers the whole entry.
        item.item = go.AddComponent<CanvasGroup>();
        var buttonObject = Assets.Ui("TrapButton", go);
        item.buttonBackground = buttonObject.AddComponent<Image>();
        item.button = buttonObject.AddComponent<Button>();
        // A back-reference from the button to its item.
        buttonObject.AddComponent<UIBuildingMenuTrapItemButton>().uiBuildingMenuTrapItem = item;
        item.icon = Assets.Ui("Icon", go).AddComponent<Image>();
        item.activeIcon = Assets.Ui("ActiveMark", go);
        item.activeIcon.AddComponent<Image>();
        item.linkableIcon = Assets.Ui("LinkableMark", go);
        item.linkableIcon.AddComponent<Image>();
        // Both texts start empty.
        item.trapName = Assets.Text(go, "TrapName");
        item.counter = Assets.Text(go, "TrapCount");
        return go;
    }

    // A runner's marker on the progress map: a slider with a live and a dead look.
    private static GameObject BuildMapRunner()
    {
        var go = Assets.Ui("MapRunner");
        var marker = go.AddComponent<UIMapRunner>();
        marker.slider = go.AddComponent<Slider>();
        marker.liveUI = Assets.Ui("Alive", go);
        // The live and dead looks are separate children, each with its own fill Image.
        marker.fill = marker.liveUI.AddComponent<Image>();
        marker.deadUI = Assets.Ui("Dead", go);
        marker.deadFill = marker.deadUI.AddComponent<Image>();
        return go;
    }
}
