using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's backdrop: the camera whose clear colour World sets from the palette, and the UI
/// gradient shown over it when the palette uses one.
/// </summary>
public class Background : MonoBehaviour
{
    public Camera cam;
    public Image gradient;

    void Awake()
    {
        The.background = this;
    }
}
