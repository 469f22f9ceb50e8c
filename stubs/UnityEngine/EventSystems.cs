// Stand-in for Unity's UnityEngine.EventSystems: drag handler interfaces and pointer event data (no raycasting).
namespace UnityEngine.EventSystems;

public abstract class UIBehaviour : MonoBehaviour { }

public class EventSystem : UIBehaviour { }

public interface IEventSystemHandler { }
public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

public struct RaycastResult
{
    public GameObject gameObject { get; set; }
}

public class PointerEventData
{
    /// <summary>
    /// The eventSystem argument is ignored here, while Unity's BaseEventData keeps it and exposes
    /// it.
    /// </summary>
    public PointerEventData(EventSystem eventSystem) { }
    public Vector2 position { get; set; }
    public Camera pressEventCamera { get; set; }
    public RaycastResult pointerCurrentRaycast { get; set; }
}
