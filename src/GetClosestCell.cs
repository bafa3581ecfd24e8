/*
 * Runs a hex-grid puzzle screen. LoadLevel turns touch off, updates the navigation buttons, and
 * slides any current level out; Clean then destroys it. It fades the level text and calls
 * instateObj, which loads a "LevelNN" prefab, restores the saved piece positions and layers, and
 * slides it in. SnapPieces then fills pieceOrder, snaps every piece onto the grid and turns touch
 * back on. The fields level, pieceOrder, pieceCount and stageClear tie these steps together.
 * Solved writes piece positions and layers back to LJ.saveLocation, and Hint spends cloud-stored
 * hints by moving one misplaced piece.
 */
using UnityEngine;
using UnityEngine.UI;
using Gamelogic.Grids;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;
using System.Collections.Generic;
using GameAnalyticsSDK;

public class GetClosestCell : GridBehaviour<PointyHexPoint> {
	Object MyPrefabFromRes;
	GameObject level;
	/// <summary>
	/// Pieces of the current level in draw order; SnapPieces fills it, Sort reorders it and Clean
	/// empties it.
	/// </summary>
	List<Transform> pieceOrder = new List<Transform>();
	/// <summary>
	/// Number of pieces in the current level; Sort uses it as the top sortingOrder.
	/// </summary>
	int pieceCount;
	/// <summary>
	/// True while no level object is on screen; instateObj sets it false and Clean sets it back to
	/// true.
	/// </summary>
	bool stageClear = true;
	public static bool LayerLocked = false;
	public GameManager GM;
	public LevelsJSON LJ;
	public GameObject tutorial, levels, IAPMenu;
	public GameObject menuButton, helpButton, levelsButton, backButton, forwardButton, hintButton;
	public Text leveltext, levelname;
	public Image levelcheck;
	public CanvasGroup text;
	public AudioSource SfxPlace, SfxPick, Level;
	int i;
	/// <summary>
	/// Screen position of each grid cell, in the order Grid enumerates them; a grid with more than
	/// 697 cells makes Start throw.
	/// </summary>
	public Vector2[] coord = new Vector2[697];
	public Camera PieceCam;
	public Text hintCount;
	/// <summary>
	/// timer is the pending 7-second tutorial call; hintMove is the tween of the last hinted piece.
	/// </summary>
	Tween timer, hintMove;
	public GameObject LayersButton;
	public Image Lock;
	public Camera MainCam;
	Color32 faded = new Color32(39, 39, 39, 0);
	Dictionary<string, object> dict = new Dictionary<string, object>();
	/// <summary>
	/// Camera resting position; together with an orthographic size of 4.5 it is the unzoomed view.
	/// </summary>
	Vector3 camreset = new Vector3(0, 0, -10f);

	void Start () {
		backButton.GetComponent<Image>().color = faded;
		forwardButton.GetComponent<Image>().color = faded;
		menuButton.GetComponent<CanvasGroup>().alpha = 0f;
		helpButton.GetComponent<CanvasGroup>().alpha = 0f;
		levelsButton.GetComponent<CanvasGroup>().alpha = 0f;
		LayersButton.GetComponent<CanvasGroup>().alpha = 0f;

		// Camera-to-cell mapping is computed once here, so it assumes PieceCam and the grid do not
		// move afterwards.
		foreach (var p in Grid)	{
			coord[i] = PieceCam.WorldToScreenPoint(transform.TransformPoint(Map[p]));
			i++;
		}
	}

	/// <summary>
	/// Switches the screen to a level, where levelid is 1-based (level 1 reads levelNames[0]).
	/// Touch stays off until SnapPieces runs after the new level slides in.
	/// </summary>
	public void LoadLevel(int levelid) {
		EasyTouch.SetEnabled(false);

		// Back and hint controls exist only from level 2 onward.
		if (levelid > 1){
			//previous
			backButton.GetComponent<Button>().interactable = true;
			backButton.GetComponent<Image>().DOFade(0.5f, 1f);
			hintButton.GetComponent<CanvasGroup>().DOFade(1f, 1f);
			hintButton.GetComponent<CanvasGroup>().interactable = true;
			hintButton.GetComponent<CanvasGroup>().blocksRaycasts = true;
		} else {
			backButton.GetComponent<Button>().interactable = false;
			backButton.GetComponent<Image>().DOFade(0f, 1f);
			hintButton.GetComponent<CanvasGroup>().DOFade(0f, 1f);
			hintButton.GetComponent<CanvasGroup>().interactable = false;
			hintButton.GetComponent<CanvasGroup>().blocksRaycasts = false;
		}

		// Forward shows only below the last level; with 40 names, level 40 has no forward button.
		if (levelid < LJ.levelNames.Length) {
			//next
			forwardButton.GetComponent<Button>().interactable = true;
			forwardButton.GetComponent<Image>().DOFade(0.5f, 1f);
		} else {
			forwardButton.GetComponent<Button>().interactable = false;
			forwardButton.GetComponent<Image>().DOFade(0f, 1f);
		}

		//fade in
		menuButton.GetComponent<Button>().interactable = true;
		menuButton.GetComponent<CanvasGroup>().DOFade(1f, 1f);
		levelsButton.GetComponent<Button>().interactable = true;
		levelsButton.GetComponent<CanvasGroup>().DOFade(1f, 1f);
		LayersButton.GetComponent<Button>().interactable = true;
		LayersButton.GetComponent<CanvasGroup>().DOFade(1f, 1f);

		// The help button and a 7-second automatic tutorial appear only on level 1 while
		// LJ.list.level[0] is false.
		if (levelid == 1 && !LJ.list.level[0]){
			helpButton.GetComponent<Button>().interactable = true;
			helpButton.GetComponent<CanvasGroup>().DOFade(1f, 1f);
			timer = DOVirtual.DelayedCall(7f, () => ShowTut(), true);
		} else {
			helpButton.GetComponent<Button>().interactable = false;
			helpButton.GetComponent<CanvasGroup>().DOFade(0f, 1f);
			ShowTut(true);
		}

		// Going forward, the old level exits to x = -6 and the new one spawns at x = +10; going
		// back reverses both sides.
		var dir = Vector3.right;		
		int val = -6;
		//direction
		if (levelid < GM.CurrentLevel) {
			dir = Vector3.left;
			val = 6;
		}

		// stageClear is set right away, so a second LoadLevel before Clean finishes does not start
		// another slide-out.
		if (!stageClear) {
			stageClear = true;
			level.transform.DOMoveX(val, 0.6f).SetEase(Ease.InQuad).OnComplete(Clean);
			if (MainCam.orthographicSize != 4.5f){
				// Camera resets wait 0.6 s so that they start after the old level has left.
				MainCam.DOOrthoSize(4.5f, 1f).SetDelay(0.6f);
			}
			if(MainCam.transform.localPosition != camreset){
				MainCam.transform.DOLocalMove(camreset, 1f).SetDelay(0.6f);
			}
		}

		// CurrentLevel must change only after the direction check above, which compares against
		// the old value.
		GM.CurrentLevel = levelid;
		CloudOnce.CloudVariables.cloudLevel = levelid;

		leveltext.text = levelid.ToString();
		if (Application.systemLanguage == SystemLanguage.English) {
			levelname.text = "\"" + LJ.levelNames[levelid - 1] + "\"";
		}
		// Zero hints shows "+", which points the player to buying more.
		if (CloudOnce.CloudVariables.hints > 0) {
			hintCount.text = CloudOnce.CloudVariables.hints.ToString();
		} else {
			hintCount.text = "+"; 
		}
		levelcheck.enabled = LJ.list.level[levelid - 1];

		text.DOKill();

		// Hidden text fades in and back out (two 1 s yoyo loops); visible text just fades out.
		// Either way the new level is spawned only once the text animation ends.
		if (text.alpha == 0) {
			text.DOFade(1f, 1f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad).OnComplete( delegate {
				instateObj(levelid, dir);
			});
		} else {
			text.alpha = 1;
			text.DOFade(0f, 1f).SetEase(Ease.InQuad).OnComplete( delegate {
				instateObj(levelid, dir);
			});
		}
	}

	public void ShowTut(bool hide = false){
		// Hides the tutorial if it is showing or if hide is forced; otherwise it shows it and
		// restarts its animations.
		if (tutorial.activeSelf || hide){
			tutorial.transform.GetChild(1).GetComponent<DOTweenAnimation>().DOPause();
			tutorial.transform.GetChild(2).GetComponent<DOTweenAnimation>().DOPause();
			tutorial.transform.GetChild(1).GetComponent<SpriteRenderer>().DOFade(0f, 0.9f);
			tutorial.transform.GetChild(2).GetComponent<SpriteRenderer>().DOFade(0f, 0.9f);
			tutorial.transform.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0f, 1f).OnComplete( delegate {
				tutorial.SetActive(false);
			});
		} else {
			tutorial.SetActive(true);
			tutorial.transform.GetChild(1).gameObject.SetActive(true);
			tutorial.transform.GetChild(2).gameObject.SetActive(true);
			tutorial.transform.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0.25f, 1f);
			tutorial.transform.GetChild(1).GetComponent<DOTweenAnimation>().DORewind();
			tutorial.transform.GetChild(2).GetComponent<DOTweenAnimation>().DORestartAllById("right");
		}

		// Any call cancels the pending automatic tutorial, so a manual toggle is not undone 7 s
		// later.
		if (timer != null && timer.IsInitialized()) {
			timer.Kill();
		}
	}

	public void CloseLevels(int levelid) {
		levels.GetComponent<CanvasGroup>().interactable = false;
		levels.GetComponent<CanvasGroup>().blocksRaycasts = false;
		levels.GetComponent<CanvasGroup>().DOFade(0f, 0.25f);

		// Picking level 0 or the current level only closes the menu; touch comes back after 0.5 s.
		if ((levelid > 0) && (GM.CurrentLevel != levelid)) {
			LoadLevel(levelid);
		} else {
			DOVirtual.DelayedCall(0.5f, () => EasyTouch.SetEnabled(true), true);
		}
	}

	public void OpenLevels() {
		EasyTouch.SetEnabled(false);
		levels.GetComponent<CanvasGroup>().DOFade(1f, 0.25f);
		levels.GetComponent<CanvasGroup>().interactable = true;
		levels.GetComponent<CanvasGroup>().blocksRaycasts = true;
	}

	public void UnloadLevel() {
		EasyTouch.SetEnabled(false);
		menuButton.GetComponent<Button>().interactable = false;
		helpButton.GetComponent<Button>().interactable = false;
		levelsButton.GetComponent<Button>().interactable = false;
		LayersButton.GetComponent<Button>().interactable = false;
		backButton.GetComponent<Button>().interactable = false;
		forwardButton.GetComponent<Button>().interactable = false;
		hintButton.GetComponent<CanvasGroup>().interactable = false;
		hintButton.GetComponent<CanvasGroup>().blocksRaycasts = false;

		menuButton.GetComponent<CanvasGroup>().DOFade(0f, 1f);
		helpButton.GetComponent<CanvasGroup>().DOFade(0f, 1f);
		levelsButton.GetComponent<CanvasGroup>().DOFade(0f, 1f);
		LayersButton.GetComponent<CanvasGroup>().DOFade(0f, 1f);
		backButton.GetComponent<Image>().DOFade(0f, 1f);
		forwardButton.GetComponent<Image>().DOFade(0f, 1f);
		hintButton.GetComponent<CanvasGroup>().DOFade(0f, 1f);

		text.DOKill();
		text.DOFade(0f, 1f);

		// Clean runs once the slide-out ends and resets stageClear.
		if (level != null) {
			level.transform.DOMoveX(-6f, 0.6f).SetEase(Ease.InQuad).OnComplete(Clean);
		}
	}

	void Clean() {
		level.transform.DOKill();
		Destroy(level);
		MyPrefabFromRes = null;
		pieceOrder.Clear();
		Resources.UnloadUnusedAssets();
		pieceCount = 0;
		stageClear = true;
	}

	void instateObj(int levelid, Vector3 direction) {
		// "D2" pads the number, so level 7 loads "Level07".
		MyPrefabFromRes = Resources.Load("Level" + levelid.ToString("D2"));
		// If the prefab is missing, nothing is spawned and touch stays off.
		if (MyPrefabFromRes) {
			stageClear = false;
			level = Instantiate((GameObject)MyPrefabFromRes, direction * 10, Quaternion.identity);

			int i = 0;
			// A nonzero saved layer on the first piece marks a saved layout; entries map to pieces
			// by child index, matching the order Solved writes them in.
			if (LJ.saveLocation.level[GM.CurrentLevel - 1].pieces[i].layer != 0) {
				foreach (Transform child in level.transform.GetChild(1)) {
					child.localPosition = LJ.saveLocation.level[GM.CurrentLevel - 1].pieces[i].pieces;
					child.GetComponent<SpriteRenderer>().sortingOrder = LJ.saveLocation.level[GM.CurrentLevel - 1].pieces[i].layer;
					i++;
				}
			}

			// Waits 0.5 s, plays the level sound as the 0.6 s slide begins, and snaps the pieces
			// once it ends.
			level.transform.DOMoveX(0f, 0.6f).OnComplete(SnapPieces).SetDelay(0.5f).OnStart(PlayDlyd);
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, levelid.ToString("D2"));
		}
	}

	public void PickSound() {
		if (SfxPick.enabled) {
			SfxPick.Play();
		}
	}

	void PlayDlyd() {
		if (Level.enabled) {
			Level.Play();
		}
	}

	void SnapPieces() {
		foreach (Transform child in level.transform.GetChild(1)) {
			pieceCount++;
			pieceOrder.Add(child);
			child.position = Snap(Camera.main.WorldToScreenPoint(child.position), child.name);
		}
		// An open levels menu keeps touch off until CloseLevels turns it back on.
		if (!levels.GetComponent<CanvasGroup>().interactable) {
			EasyTouch.SetEnabled(true);
		}
        DOVirtual.DelayedCall(0.5f, System.GC.Collect, true);
        CloudOnce.Cloud.Storage.Save();
	}

	public void Sort (string name) {
		if (pieceOrder.Count > 0) {
			// Sorts ascending by sortingOrder, then renumbers from 1 and puts the named piece on
			// top. For example, A=1, B=5, C=9 with A named and pieceCount 3 becomes B=1, C=2, A=3.
			// If the name matches no piece, the pieces simply get 1..n.
			pieceOrder.Sort(delegate(Transform a, Transform b) { return (a.GetComponent<SpriteRenderer>().sortingOrder.CompareTo(b.GetComponent<SpriteRenderer>().sortingOrder)); } );
		}

		int i = 0;
		foreach (Transform piece in pieceOrder) {
			if (piece.name != name) {
				i++;
				piece.GetComponent<SpriteRenderer>().sortingOrder = i;
			} else {
				piece.GetComponent<SpriteRenderer>().sortingOrder = pieceCount;
			}
		}
	}

	public Vector3 Snap (Vector3 snap, string name) {

		// Maps the screen point to a grid cell, then checks that cell and its neighbours by world
		// distance to the point. It returns the closest cell's world position; because the test is
		// a strict <, ties keep the first cell checked.
		var hitPos = GridBuilderUtils.ScreenToWorld(this.gameObject, snap);

		var n = Map[hitPos];
		var cell = Grid[n];

		var screenPos = Camera.main.ScreenToWorldPoint(snap);

		var spriteCell = (SpriteCell)cell;

		float distance = Vector3.Distance(spriteCell.transform.position, screenPos);

		var pos = spriteCell.transform.position;

		float minDistance = distance;

		foreach (var p in Grid.GetNeighbors(n)) {
			var tile = (SpriteCell)Grid[p];

			distance = Vector3.Distance(tile.transform.position, screenPos);

			if (distance < minDistance) {
				pos = tile.transform.position;
				minDistance = distance;
			}
		}

		return pos;
	}

	public void Solved () {
		if (SfxPlace.enabled) {
			SfxPlace.Play();
		}

		// On level 1 with the tutorial showing, each arrow hides once its piece leaves its
		// starting spot.
		if (tutorial.activeSelf && level.name == "Level01(Clone)") {
			foreach (Transform piece in pieceOrder) {
				if ((piece.name == "p1") && piece.localPosition != new Vector3(-1.039171f, -1.800026f, 0f)) {
					tutorial.transform.GetChild(1).gameObject.SetActive(false);
				}
				if ((piece.name == "p2") && piece.localPosition != new Vector3(1.039171f, -1.800026f, 0f)) {
					tutorial.transform.GetChild(2).gameObject.SetActive(false);
				}
			}
		}

		// Saves each piece by child index; instateObj reads these back.
		int i = 0;
		foreach (Transform piece in level.transform.GetChild(1)) {
			LJ.saveLocation.level[GM.CurrentLevel - 1].pieces[i].pieces = piece.localPosition;
			LJ.saveLocation.level[GM.CurrentLevel - 1].pieces[i].layer = piece.GetComponent<SpriteRenderer>().sortingOrder;
			i++;
		}

		if (timer != null && timer.IsInitialized()) {
			 timer.Kill();
		}

		// Turns PieceCam on and sets Grab.grab.
		PieceCam.enabled = true;
		Grab.grab = true;
	}

	public void EndAnim() {
		if (level != null) {
			// Fades and scales the level's first child over 1.5 s after a 0.25 s delay, while the
			// camera returns to its default view.
			level.transform.GetChild(0).GetComponent<SpriteRenderer>().DOFade(0f, 1.5f).SetDelay(0.25f); 
			level.transform.GetChild(0).DOScale(1.5f, 1.5f).SetDelay(0.25f);
			if (MainCam.orthographicSize != 4.5f){
				MainCam.DOOrthoSize(4.5f, 1f);
			}
			if(MainCam.transform.localPosition != camreset){
				MainCam.transform.DOLocalMove(camreset, 1f);
			}
		}
	}

	public void Hint() {
		// Hints work only while touch is enabled, which excludes level transitions and open menus.
		if (EasyTouch.GetEnabled()){
			if (CloudOnce.CloudVariables.hints > 0){
				// Presses are ignored while the previous hint tween is still playing.
				if ((hintMove == null) || (!hintMove.IsPlaying())) {
					// Each hint entry stores a 1-based child index in layer and a target local
					// position in pieces. Every piece checked is raised to the top by Sort. The
					// first one not at its target is moved there, costs one hint, and ends the
					// loop.
					foreach (var h in LJ.hintLocation.level[GM.CurrentLevel - 1].pieces) {

						var piece = level.transform.GetChild(1).GetChild(h.layer - 1);
						Sort (piece.name);

						if ((Vector2)piece.localPosition != h.pieces) {
							hintMove = piece.DOLocalMove(h.pieces, 0.5f);
							CloudOnce.CloudVariables.hints --;
							if (CloudOnce.CloudVariables.hints > 0) {
								hintCount.text = CloudOnce.CloudVariables.hints.ToString();
							} else {
								hintCount.text = "+"; 
							}
							CloudOnce.Cloud.Storage.Save();
							dict["level"] = "#" + GM.CurrentLevel.ToString("D2");
							Analytics.CustomEvent("hintUsed", dict);
							break;
						}
					}
					// Solved runs 0.6 s later, after the 0.5 s move, even when no piece needed
					// moving.
					DOVirtual.DelayedCall(0.6f, Solved, true);
				}
			} else {
				// With no hints left, the purchase menu opens instead.
				OpenIAP();
			}
		}
	}

	public void AddHint(int count){
		CloudOnce.CloudVariables.hints += count;
		hintCount.text = CloudOnce.CloudVariables.hints.ToString();
		CloudOnce.Cloud.Storage.Save();
	}

	public void CloseIAP() {
		IAPMenu.GetComponent<CanvasGroup>().interactable = false;
		IAPMenu.GetComponent<CanvasGroup>().blocksRaycasts = false;
		IAPMenu.GetComponent<CanvasGroup>().DOFade(0f, 0.25f);
		// Touch comes back 0.5 s after the menu starts fading out.
		DOVirtual.DelayedCall(0.5f, () => EasyTouch.SetEnabled(true), true);
	}

	public void OpenIAP() {
		EasyTouch.SetEnabled(false);
		// Calls newAds.checkRewarded before the menu fades in, with touch already off.
		newAds.checkRewarded();
		IAPMenu.GetComponent<CanvasGroup>().DOFade(1f, 0.25f);
		IAPMenu.GetComponent<CanvasGroup>().interactable = true;
		IAPMenu.GetComponent<CanvasGroup>().blocksRaycasts = true;
	}

	public void LayerL() {
		// Each call flips LayerLocked and shows or hides the lock icon to match.
		if (!LayerLocked) {
			LayerLocked = true;
			Lock.enabled = true;
		} else {
			LayerLocked = false;
			Lock.enabled = false;
		}
	}
}
