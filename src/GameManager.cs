using UnityEngine;

public class GameManager : MonoBehaviour {
	public int CurrentLevel;
	public GetClosestCell GCC;
	public LevelsJSON LJ;

	// Grab calls this when the piece camera's colours match the current level's answer.
	public void CheckSolved () {
		LJ.list.level[CurrentLevel - 1] = true;
		GCC.levelcheck.enabled = true;
		GCC.EndAnim();
	}
}
