using UnityEngine;
using static Build;
using static Pieces;

/// <summary>
/// Builds the "Patterns" scene in code: one root holding the pattern prefabs the levels are chained
/// from. Each pattern starts at its own origin and ends at its end point; its first floor's top is at
/// 0. Where a drop off a raised end would carry the player past the start of what follows (the
/// mechanism's plate after the ledges, the step after the crumbling bridge's wall in level 2), the
/// end point is at the height of the floor it ends on.
/// </summary>
public static class PatternsScene
{
    static Transform root;
    static int count;

    public static void Build()
    {
        root = Obj("Patterns").transform;
        count = 0;

        // The run piece: a plain stretch with a light and a torch.
        Transform p = NewPattern("Run", 20, Pattern.Type.RunPiece, false, 1);
        Floor(p, 0, 20);
        SpaceLight(p, 10, 6);
        Prop(p, global::Prop.Type.Torch, 4, 3);
        Prop(p, global::Prop.Type.BackgroundProp, 14, 2);

        // The tutorial: a short stretch with a gem to pick up.
        p = NewPattern("Tutorial", 20, Pattern.Type.Generic, false, 1);
        Floor(p, 0, 20);
        Item<GemItem>(p, 10, 1);

        // A gap over a pitfall, with a gem to jump for.
        p = NewPattern("Gap", 28, Pattern.Type.Generic, true, 1);
        Floor(p, 0, 8);
        Trigger(p, global::Trigger.Type.Pitfall, 8, 18, -8, -5);
        Floor(p, 18, 28);
        Item<GemItem>(p, 13, 3).amount = 1500;

        // A drop with nothing under it but the pattern's floor, for manual levels.
        p = NewPattern("Drop", 28, Pattern.Type.Generic, false, 1);
        Floor(p, 0, 8);
        Floor(p, 18, 28);

        // A crumbling bridge over a pit whose bottom it crashes onto, with a key above it; the wall
        // at its end holds the player on it until they jump to its top's edge and climb.
        p = NewPattern("Crumble", 28, Pattern.Type.Generic, true, 1, 4);
        Floor(p, 0, 8);
        Crumbling(p, 8, 14, 0);
        Trigger(p, global::Trigger.Type.Pitfall, 8, 14, -8, -5);
        Floor(p, 8, 14, -12);
        Floor(p, 14, 28, 4);
        Item<KeyItem>(p, 11, 2);

        // Spikes in the floor that rise as the player nears, and a slicer further on.
        p = NewPattern("Spikes", 36, Pattern.Type.Generic, true, 2);
        Block(p, 0, 36, 0);
        Platform(p, 0, 11, 0);
        Spikes(p, 12, 0);
        Platform(p, 13, 36, 0);
        Slicer(p, 26, 2);
        Item<PotionItem>(p, 18, 1);

        // A pressure plate opens a gate, switches off a spike trap and raises a block into a gap.
        p = NewPattern("Mechanism", 40, Pattern.Type.Generic, true, 2);
        Block(p, 0, 24, 0);
        Platform(p, 0, 5, 0);
        PressurePlate plate = Plate(p, 5, 7, 0);
        Platform(p, 7, 19, 0);
        SpikePlatform trapSpikes = Spikes(p, 20, 0);
        Trap trap = trapSpikes.gameObject.AddComponent<Trap>();
        Platform(p, 21, 24, 0);
        Block bridge = Floor(p, 24, 30);
        bridge.startMove = true;
        bridge.startMoveActivation = global::Block.StartMoveActivationType.Manual;
        bridge.startOffset = new Vector3(0, -8, 0);
        Floor(p, 30, 40);
        plate.openGates = new[] { Gate(p, 15, 0) };
        plate.disableTraps = new[] { trap };
        plate.moveBlocks = new[] { bridge };

        // A step to pull up on (a half ledge), then a higher block to hang from and climb.
        p = NewPattern("Ledges", 36, Pattern.Type.Generic, true, 3, 6);
        Floor(p, 0, 10);
        Floor(p, 10, 16, 2);
        Block(p, 16, 36, 6);
        Platform(p, 16, 18, 6);
        Platform(p, 18, 36, 6);
        Prop(p, global::Prop.Type.Window, 26, 9);

        // A wall too high to jump, with a ledge to jump up from, and a jump-away ledge on a pillar.
        p = NewPattern("Wall", 40, Pattern.Type.Generic, true, 3);
        Floor(p, 0, 12);
        Ledge(p, 11.5f, 4.5f, global::Ledge.Type.JumpUp, Pawn.Direction.Left);
        Floor(p, 12, 40, 14, 14);
        Ledge(p, 30.5f, 17.5f, global::Ledge.Type.JumpAway, Pawn.Direction.Left);
        Block(p, 31, 33, 19, 5);

        // A trampoline up to a high block, with props that vary by seed; the camera holds still
        // from the run-up until the landing.
        p = NewPattern("Trampoline", 64, Pattern.Type.Generic, true, 2);
        Floor(p, 0, 16);
        Trigger(p, global::Trigger.Type.CameraXLock, 2, 4, 0, 4).cameraOffset = new Vector3(4, 0, 0);
        Trampoline(p, 8, 0);
        Floor(p, 16, 64, 10);
        SpawnRandomObjects spawner = p.gameObject.AddComponent<SpawnRandomObjects>();
        spawner.prefabList = List(Prop(p, global::Prop.Type.Debris, 4, 1).gameObject,
                                  Prop(p, global::Prop.Type.Pillars, 4, 1).gameObject);

        // A stretch made of a start, a repeated middle piece and an end; the middle holds objects
        // that come with difficulty (spikes) and ones that help (gems).
        p = NewPattern("Corridor", 0, Pattern.Type.Generic, true, 2);
        Pattern corridor = p.GetComponent<Pattern>();
        corridor.startPieceEndPoint = Obj("StartEnd", p, 6).transform;
        Floor(p, 0, 6);
        GameObject middle = Obj("Middle", p, 6);
        MiddlePiece piece = middle.AddComponent<MiddlePiece>();
        Floor(middle.transform, 0, 10);
        piece.middlePieceEnd = Obj("MiddleEnd", middle.transform, 10).transform;
        piece.VariableDifficultyObjects = new[] { Spikes(middle.transform, 5, 0).gameObject };
        piece.VariableHelpfulObjects = new[] { Item<GemItem>(middle.transform, 3, 1).gameObject, Item<GemItem>(middle.transform, 7, 1).gameObject };
        corridor.middlePiece = piece;
        corridor.minMiddlePieceCount = 1;
        corridor.maxMiddlePieceCount = 3;
        GameObject end = Obj("End", p, 16);
        Floor(end.transform, 0, 8);
        corridor.endPiece = end;
        corridor.endPoint.SetParent(end.transform, false);
        corridor.endPoint.localPosition = new Vector3(8, 0, 0);
        corridor.environmentContent.dungeon = Obj("DungeonContent", p);
        Prop(corridor.environmentContent.dungeon.transform, global::Prop.Type.LargeColumnsBottom, 2, 0);

        // The end piece: the finish door.
        p = NewPattern("End", 30, Pattern.Type.Generic, false, 1);
        Floor(p, 0, 30);
        Door(p, 12, 0);
    }

    static Transform NewPattern(string name, float length, Pattern.Type type, bool isPuzzle, int difficulty, float endTop = 0)
    {
        // Prefabs are laid out apart from each other, high above the level.
        GameObject go = Obj(name, root, count * 100, 1000);
        count++;
        Pattern pattern = go.AddComponent<Pattern>();
        pattern.type = type;
        pattern.isPuzzle = isPuzzle;
        pattern.difficulty = difficulty;
        pattern.startPoint = Obj("StartPoint", go.transform).transform;
        pattern.endPoint = Obj("EndPoint", go.transform, length, endTop).transform;
        pattern.VariableDifficultyObjects = new GameObject[0];
        pattern.VariableHelpfulObjects = new GameObject[0];
        pattern.environmentContent = new Pattern.EnvironmentContent();
        return go.transform;
    }
}
