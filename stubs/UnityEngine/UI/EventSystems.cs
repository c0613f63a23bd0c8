// Stand-in for UnityEngine.EventSystems: UIBehaviour, the EventSystem's drag threshold, pointer data and handler interfaces.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}
	}

	public class EventSystem : UIBehaviour
	{
		public int pixelDragThreshold = 10;
	}

	public class PointerEventData
	{
		public Vector2 pressPosition;

		/// <summary>
		/// The argument is dropped here; Unity's event data keeps this event system.
		/// </summary>
		public PointerEventData(EventSystem eventSystem)
		{
		}
	}

	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
