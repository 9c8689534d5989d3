/*
 * A Block that also exposes a MeshCollider; no extra behaviour.
 */
using UnityEngine;

public class Slope : Block
{
    [Header("Slope")]
    public MeshCollider meshCollider;
}
