// Stand-in for EasyTouch (HedgehogTeam.EasyTouch) touch input: the touch flag, the drag events, and the touch screen's drag that the engine's part calls.
using UnityEngine;

namespace HedgehogTeam.EasyTouch {
	public class Gesture {
		public GameObject pickedObject;
		public Vector2 position;
	}

	public static class EasyTouch {
		public delegate void TouchHandler(Gesture gesture);
		public static event TouchHandler On_DragStart, On_Drag, On_DragEnd;
		static bool enabled = true;

		public static void SetEnabled(bool enable) { enabled = enable; }
		public static bool GetEnabled() => enabled;

		// A finger picks the object where it lies on the main camera's screen and drags it to screenPoint.
		public static void Drag(GameObject picked, Vector2 screenPoint) {
			if (!enabled) return;
			On_DragStart?.Invoke(new Gesture { pickedObject = picked, position = Camera.main.WorldToScreenPoint(picked.transform.position) });
			On_Drag?.Invoke(new Gesture { pickedObject = picked, position = screenPoint });
			On_DragEnd?.Invoke(new Gesture { pickedObject = picked, position = screenPoint });
		}
	}
}
