// Stand-in for the Unity engine's EventSystem (UnityEngine.EventSystems): current is the scene's
// enabled, active EventSystem (null without one); whether the pointer is over the UI is what the
// host set with EngineHost.SetPointerOverUI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current
        {
            get
            {
                foreach (EventSystem e in FindObjectsOfType<EventSystem>())
                {
                    if (e.enabled)
                    {
                        return e;
                    }
                }
                return null;
            }
        }

        public bool IsPointerOverGameObject()
        {
            return EngineHost.pointerOverUI;
        }
    }
}
