// Stand-in for UnityEngine.EventSystems (pointer event data and handler interfaces), written for this project's scripts.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
