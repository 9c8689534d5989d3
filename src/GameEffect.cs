using UnityEngine;

/// <summary>
/// A spawned effect. Its particle systems are listed so that callers can stop them and let the
/// particles already out fade in place.
/// </summary>
public class GameEffect : MonoBehaviour
{
    public ParticleSystem[] particleSystems;
}
