// Stand-in for Unity's pointer input to the UI (Unity can't be had here): the host clicks a GameObject
// and the handlers get pointer down, up and click, as the EventSystem would send them.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static void Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            PointerEventData data = new PointerEventData(null);
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        }

        // As Unity: the event goes to the nearest object, from the target up its parents, that has an
        // active and enabled handler, and to every such handler on it.
        private static void Send<T>(GameObject target, Action<T> call) where T : class
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                bool handled = false;
                foreach (MonoBehaviour behaviour in t.gameObject.GetComponents<MonoBehaviour>())
                {
                    if (behaviour is T handler && behaviour.isActiveAndEnabled)
                    {
                        call(handler);
                        handled = true;
                    }
                }
                if (handled)
                {
                    return;
                }
            }
        }
    }
}
