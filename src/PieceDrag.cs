/*
 * Moves pieces by EasyTouch drags. When a drag starts, it plays the pick sound and, unless layers
 * are locked, passes the piece's name to GCC.Sort. During the drag, the piece follows the finger
 * on the main camera and keeps its z. On the drop, GCC.Snap places the piece and GCC.Solved runs.
 * The handlers are static events, so OnDestroy removes them.
 */
using UnityEngine;
using HedgehogTeam.EasyTouch;

public class PieceDrag : MonoBehaviour {
	public GetClosestCell GCC;

	void Start () {
		EasyTouch.On_DragStart += DragStart;
		EasyTouch.On_Drag += Drag;
		EasyTouch.On_DragEnd += DragEnd;
	}

	void OnDestroy () {
		EasyTouch.On_DragStart -= DragStart;
		EasyTouch.On_Drag -= Drag;
		EasyTouch.On_DragEnd -= DragEnd;
	}

	void DragStart (Gesture gesture) {
		GCC.PickSound();
		if (!GetClosestCell.LayerLocked) {
			GCC.Sort(gesture.pickedObject.name);
		}
	}

	void Drag (Gesture gesture) {
		Transform piece = gesture.pickedObject.transform;
		Vector3 finger = Camera.main.ScreenToWorldPoint(gesture.position);
		piece.position = new Vector3(finger.x, finger.y, piece.position.z);
	}

	void DragEnd (Gesture gesture) {
		Transform piece = gesture.pickedObject.transform;
		piece.position = GCC.Snap(Camera.main.WorldToScreenPoint(piece.position), piece.name);
		GCC.Solved();
	}
}
