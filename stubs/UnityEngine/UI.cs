// Stand-in of the Unity engine (not Unity's code): the UI text and event system pieces that the
// menus use. Nothing is drawn; the host sets the selected object.
namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public class Text : Behaviour {
        public string text { get; set; }
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }
}

namespace UnityEngine.EventSystems {
    public class EventSystem : Behaviour {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}
