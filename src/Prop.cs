/*
 * Chooses meshes for a level prop when Generate is called. Each entry in interchangeableModels
 * gets a random mesh from its own list. After that, a prop that is not unique and has a renderer
 * and filter takes a mesh from the current environment's pool for its type, and is destroyed if
 * none is found. When such a mesh is set, the prop and all its children are marked static so that
 * World.BatchChildren can combine them.
 */
using UnityEngine;

public class Prop : TilePiece
{
    public enum Type
    {
        Generic,
        Torch,
        Window,
        Door,
        Debris,
        Pillars,
        LargeColumnsBottom,
        LargeColumnsMiddle,
        LargeColumnsTop,
        Bricks,
        BackgroundProp
    }

    public bool unique;

    public Type type;

    /// <summary>
    /// Pairs a filter with the meshes it may show; Generate picks one of them at random.
    /// </summary>
    [System.Serializable]
    public class InterchangeableMesh
    {
        public MeshFilter filter;
        public Mesh[] meshes;
    }

    [Header("Graphics")]
    public InterchangeableMesh[] interchangeableModels;

    public bool indoors = true;
    public bool outdoors = true;

    public override void Generate()
    {
        Mesh[] availableMeshes = null;
        Mesh meshToAssign = null;

        if (interchangeableModels.Length > 0)
        {
            foreach (var model in interchangeableModels)
            {
                // Random.Range with ints excludes the upper bound, so any index from 0 to Length -
                // 1 can be drawn.
                model.filter.sharedMesh = model.meshes[Random.Range(0, model.meshes.Length)];
            }
        }

        if (!unique && meshRend && meshFilter)
        {
            if (type != Type.BackgroundProp)
            {
                switch (type)
                {
                    case Type.Torch:
                        availableMeshes = The.world.environment.torches;
                        break;
                    case Type.Window:
                        availableMeshes = The.world.environment.windows;
                        break;
                    // Door has no pool, so a non-unique Door is destroyed below.
                    case Type.Door:
                        break;
                    case Type.Debris:
                        availableMeshes = The.world.environment.debris;
                        break;
                    case Type.Pillars:
                        availableMeshes = The.world.environment.pillars;
                        break;
                    case Type.LargeColumnsBottom:
                        // Column parts use one fixed mesh rather than a random pick.
                        meshToAssign = The.world.environment.LargeColumnsBottom;
                        break;
                    case Type.LargeColumnsMiddle:
                        meshToAssign = The.world.environment.LargeColumnsMiddle;
                        break;
                    case Type.LargeColumnsTop:
                        meshToAssign = The.world.environment.LargeColumnsTop;
                        break;
                    case Type.Bricks:
                        availableMeshes = The.world.environment.backgroundBricks;
                        break;
                }

                if (availableMeshes != null && availableMeshes.Length > 0)
                {
                    meshToAssign = availableMeshes[Random.Range(0, availableMeshes.Length)];
                }

                if (meshToAssign != null)
                {
                    meshFilter.sharedMesh = meshToAssign;
                }
                else
                {
                    // Destroy is deferred to the end of the frame; meshToAssign is null here, so
                    // the static marking below is skipped.
                    Destroy(gameObject);
                }
            }
        }

        // Unique and background props never pass this test, since meshToAssign stays null for
        // them.
        if (meshToAssign != null)
        {
            var children = GetComponentsInChildren<Transform>();
            foreach (var child in children)
            {
                child.gameObject.isStatic = true;
            }
        }
    }
}
