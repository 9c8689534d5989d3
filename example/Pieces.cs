/*
 * Builds the parts that level patterns are made of, each as a named object with its component,
 * colliders, animator and blank models set up. Solid puts walkable and blocking parts on the solid
 * layer. The generic Block and Platform builders size a box from a span x0 to x1 and give it a
 * depth of 4, and the typed pieces add their own colliders, effects and child anchors on top.
 * Every builder returns its component so callers can link it, for instance into a pressure plate's
 * lists.
 */
using UnityEngine;
using static Build;

/// <summary>
/// Builders for the level parts that the pattern prefabs are made of. Positions are local to the
/// parent; a floor's top is at y, the player's feet stand on it.
/// </summary>
public static class Pieces
{
    static GameObject Solid(string name, Transform parent, float x, float y)
    {
        GameObject go = Obj(name, parent, x, y);
        // SolidLayer is the layer behind the mask GameScene gives GameLogic.solidLayers.
        go.layer = SolidLayer;
        return go;
    }

    /// <summary>
    /// A block from x0 to x1 under a walking surface at top: its own top sits a little lower, where
    /// the platforms on it rest.
    /// </summary>
    public static Block Block(Transform parent, float x0, float x1, float top, float height = 8)
    {
        return Block<Block>("Block", parent, x0, x1, top, height);
    }

    static T Block<T>(string name, Transform parent, float x0, float x1, float top, float height) where T : Block
    {
        // The centre sits half the height below a top that is 0.2 under the walking surface: top 0
        // and height 8 give a centre at -4.2 and a box from -8.2 to -0.2, 4 deep.
        GameObject go = Solid(name, parent, (x0 + x1) * 0.5f, top - 0.2f - height * 0.5f);
        T block = Add<T>(go);
        block.boxCollider = Box(go, new Vector3(x1 - x0, height, 4));
        block.canLand = true;
        // The front face model sits at z -2, the near face of the 4-deep box.
        block.frontFace = Model(go.transform, "Front", 0, 0, -2);
        block.anim = Add<Animator>(go);
        return block;
    }

    /// <summary>A floor: a block with a platform along its top, which the player runs on.</summary>
    public static Block Floor(Transform parent, float x0, float x1, float top = 0, float height = 8)
    {
        Block block = Block(parent, x0, x1, top, height);
        Platform(parent, x0, x1, top);
        return block;
    }

    static T Platform<T>(string name, Transform parent, float x0, float x1, float top) where T : Platform
    {
        GameObject go = Solid(name, parent, (x0 + x1) * 0.5f, top);
        T platform = Add<T>(go);
        // The 0.5-high box is shifted down by half its height, so it spans from top - 0.5 to top
        // and the surface sits exactly at top.
        platform.boxCollider = Box(go, new Vector3(x1 - x0, 0.5f, 4), new Vector3(0, -0.25f, 0));
        platform.anim = Add<Animator>(go);
        Model(go.transform);
        return platform;
    }

    public static Platform Platform(Transform parent, float x0, float x1, float top)
    {
        return Platform<Platform>("Platform", parent, x0, x1, top);
    }

    public static CrumblingPlatform Crumbling(Transform parent, float x0, float x1, float top)
    {
        CrumblingPlatform platform = Platform<CrumblingPlatform>("CrumblingPlatform", parent, x0, x1, top);
        // global:: is needed because Pieces has its own Platform method, which would otherwise
        // hide the type name here.
        platform.type = global::Platform.Type.Crumbling;
        platform.crumbleParticles = Add<ParticleSystem>(Obj("CrumbleParticles", platform.transform));
        return platform;
    }

    public static PressurePlate Plate(Transform parent, float x0, float x1, float top)
    {
        PressurePlate plate = Platform<PressurePlate>("PressurePlate", parent, x0, x1, top);
        plate.type = global::Platform.Type.PressurePlate;
        // Every list starts empty, not null.
        plate.openGates = new Gate[0];
        plate.closeGates = new Gate[0];
        plate.enableTraps = new Trap[0];
        plate.disableTraps = new Trap[0];
        plate.enablePressurePlates = new PressurePlate[0];
        plate.disablePressurePlates = new PressurePlate[0];
        plate.moveBlocks = new Block[0];
        return plate;
    }

    /// <summary>Upward spikes two units wide, centred on x, flush with a floor at top.</summary>
    public static SpikePlatform Spikes(Transform parent, float x, float top)
    {
        SpikePlatform spikes = Platform<SpikePlatform>("SpikePlatform", parent, x - 1, x + 1, top);
        spikes.type = global::Platform.Type.Spikes;
        // The spike box is 2 by 1.5 by 2 with its centre 0.75 up, so it covers from the floor top
        // to 1.5 above it; SpikeCenter marks that same middle.
        GameObject spikeBox = Obj("SpikeCollider", spikes.transform, 0, 0.75f);
        spikes.spikeCollider = Box(spikeBox, new Vector3(2, 1.5f, 2));
        spikes.spikeCenter = Obj("SpikeCenter", spikes.transform, 0, 0.75f).transform;
        spikes.modelObject = Obj("SpikeModel", spikes.transform);
        spikes.rends = new[] { Model(spikes.modelObject.transform, "Spike") };
        return spikes;
    }

    public static Trampoline Trampoline(Transform parent, float x, float top)
    {
        Trampoline trampoline = Platform<Trampoline>("Trampoline", parent, x - 1, x + 1, top);
        GameObject trigger = Obj("Trigger", trampoline.transform);
        trampoline.trigger = Box(trigger, new Vector3(2, 1, 2), new Vector3(0, 0.5f, 0));
        trampoline.baseFilter = Add<MeshFilter>(Obj("Base", trampoline.transform));
        // GetComponentInChildren checks the trampoline first, then its children in order; the
        // Model child from Platform<T> comes before Base, so this is the platform's filter, not
        // the base's.
        trampoline.platformFilter = trampoline.transform.GetComponentInChildren<MeshFilter>();
        // The bounce clip has no events.
        return trampoline;
    }

    public static Gate Gate(Transform parent, float x, float bottom, float height = 6)
    {
        // A gate is a block whose top is bottom + height: bottom 0 and height 6 give a
        // one-unit-wide box from -0.2 to 5.8.
        Gate gate = Block<Gate>("Gate", parent, x - 0.5f, x + 0.5f, bottom + height, height);
        // Only the reference is cleared; the Front model object stays, and its filter is the one
        // found next.
        gate.frontFace = null;
        gate.generateBricks = false;
        gate.gateMeshFilter = gate.GetComponentInChildren<MeshFilter>();
        gate.openEffect = Effect("OpenEffect", gate.transform);
        gate.closeEffect = Effect("CloseEffect", gate.transform);
        // The gate's clips: a tick while the bars rise, a clang when they drop.
        gate.anim.AddEvent("Open", "OpeningTickEffect", 0.2f);
        gate.anim.AddEvent("Close", "ShutEffect", 0.1f);
        return gate;
    }

    public static Slicer Slicer(Transform parent, float x, float y)
    {
        GameObject go = Obj("Slicer", parent, x, y);
        Slicer slicer = Add<Slicer>(go);
        slicer.anim = Add<Animator>(go);
        // The blade comes down a quarter of a second into the "Slice" clip.
        slicer.anim.AddEvent("Slice", "Slice", 0.25f);
        // The 1.5 by 4 by 4 box is centred on the slicer's own position.
        slicer.boxCollider = Box(go, new Vector3(1.5f, 4, 4));
        slicer.sliceEffect = Effect("SliceEffect", go.transform);
        Model(go.transform);
        return slicer;
    }

    public static Ledge Ledge(Transform parent, float x, float y, Ledge.Type type, Pawn.Direction facing)
    {
        GameObject go = Solid("Ledge", parent, x, y);
        Ledge ledge = Add<Ledge>(go);
        ledge.type = type;
        ledge.direction = facing;
        // Ledges are on the solid layer too, with a 1 by 0.5 by 2 box.
        ledge.boxCollider = Box(go, new Vector3(1, 0.5f, 2));
        ledge.meshRend = Model(go.transform);
        ledge.meshFilter = ledge.meshRend.GetComponent<MeshFilter>();
        return ledge;
    }

    public static Trigger Trigger(Transform parent, Trigger.Type type, float x0, float x1, float y0, float y1)
    {
        // No collider is added here, and the size lives in the scale: x0 0, x1 4, y0 0 and y1 2
        // give a centre at (2, 1) and a scale of (4, 2, 4). The name is the enum value's name
        // followed by Trigger.
        GameObject go = Obj(type + "Trigger", parent, (x0 + x1) * 0.5f, (y0 + y1) * 0.5f);
        go.transform.localScale = new Vector3(x1 - x0, y1 - y0, 4);
        Trigger trigger = Add<Trigger>(go);
        trigger.type = type;
        return trigger;
    }

    public static T Item<T>(Transform parent, float x, float y) where T : Item
    {
        GameObject go = Obj(typeof(T).Name, parent, x, y);
        T item = Add<T>(go);
        item.graphics = Obj("Graphics", go.transform).transform;
        item.meshRend = Model(item.graphics);
        item.collectEffect = Effect("CollectEffect", go.transform);
        item.collectEffect.gameObject.SetActive(false);
        item.lightSource = Add<Light>(Obj("Light", go.transform));
        item.lightSource.intensity = 1;
        return item;
    }

    public static Prop Prop(Transform parent, Prop.Type type, float x, float y)
    {
        // Props sit at z 1, one unit further along z than the play pieces, and start with no
        // interchangeable meshes.
        GameObject go = Obj(type + "Prop", parent, x, y, 1);
        Prop prop = Add<Prop>(go);
        prop.type = type;
        prop.meshRend = Model(go.transform);
        prop.meshFilter = prop.meshRend.GetComponent<MeshFilter>();
        prop.interchangeableModels = new Prop.InterchangeableMesh[0];
        return prop;
    }

    public static SpaceLight SpaceLight(Transform parent, float x, float y)
    {
        GameObject go = Obj("SpaceLight", parent, x, y, -2);
        SpaceLight spaceLight = Add<SpaceLight>(go);
        spaceLight._light = Add<Light>(go);
        spaceLight._light.intensity = 2;
        spaceLight._light.enabled = false;
        return spaceLight;
    }

    public static FinishDoor Door(Transform parent, float x, float y)
    {
        GameObject go = Obj("FinishDoor", parent, x, y, 1);
        FinishDoor door = Add<FinishDoor>(go);
        door.anim = Add<Animator>(go);
        // Anchors are local to the door: the camera target is 3 up, the stairs run from (0, 0, 1)
        // to (0, 2, 4), and the level text is 5 up.
        door.cameraTarget = Obj("CameraTarget", go.transform, 0, 3, 0).transform;
        door.stairsStart = Obj("StairsStart", go.transform, 0, 0, 1).transform;
        door.stairsEnd = Obj("StairsEnd", go.transform, 0, 2, 4).transform;
        door.baseFilter = Model(go.transform, "Base").GetComponent<MeshFilter>();
        // meshRend is the Base model's renderer, fetched from the object that holds its filter.
        door.meshRend = door.baseFilter.GetComponent<MeshRenderer>();
        door.doorFilter = Model(go.transform, "Doors").GetComponent<MeshFilter>();
        door.stepsRenderer = Model(go.transform, "Steps");
        door.gradientRenderer = Model(go.transform, "Gradient");
        door.levelText = Add<TextMesh>(Obj("LevelText", go.transform, 0, 5));
        return door;
    }
}
