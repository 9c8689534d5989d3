using UnityEngine;

namespace Rennotra
{
    /// <summary>
    /// The scene's debug console; measures the frame rate over unscaled time, so a frozen time
    /// scale doesn't stop it.
    /// </summary>
    public class Console : MonoBehaviour
    {
        public static Console instance;

        /// <summary>
        /// Frames per second over the last half second.
        /// </summary>
        public float fps;

        int frames;
        float elapsed;

        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            frames++;
            elapsed += Time.unscaledDeltaTime;

            if (elapsed >= 0.5f)
            {
                fps = frames / elapsed;
                frames = 0;
                elapsed = 0;
            }
        }
    }
}
