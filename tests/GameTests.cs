/*
 * Drives the scene from Scene.Build with xUnit. Tests call GetClosestCell's level, menu, hint and
 * layer methods and EasyTouch drags, advance time with Scene.Wait, and check buttons, texts, piece
 * positions, sorting orders, saved layouts and fades. The constructor resets static state (layer
 * lock, grab flag, cloud hints, touch flag, UI culture) before each build, because Build replaces
 * the scene objects but not those statics. Helpers turn a grid cell into a world point through the
 * grid's transform, then into a main-camera screen point for a drag.
 */
using System;
using System.Globalization;
using BrivaVik;
using CloudOnce;
using DG.Tweening;
using Gamelogic.Grids;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-ins hold static state: one test at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
	readonly Scene s;
	readonly GetClosestCell g;

	public GameTests() {
		// An en-US UI culture makes Application.systemLanguage report English.
		CultureInfo.CurrentUICulture = new CultureInfo("en-US");
		GetClosestCell.LayerLocked = Grab.grab = false;
		CloudVariables.hints = 0;
		EasyTouch.SetEnabled(true);
		s = Scene.Build();
		g = s.game;
	}

	/// <summary>
	/// Four seconds, or 120 frames, lets a load's tweens finish before any assertion.
	/// </summary>
	void Load(int level) { g.LoadLevel(level); s.Wait(4); }
	bool Interactable(GameObject button) => button.GetComponent<Button>().interactable;
	/// <summary>
	/// Map gives a grid-local point; the grid's transform turns it into the world position that
	/// piece.position is compared with.
	/// </summary>
	Vector3 Cell(int x, int y) => g.transform.TransformPoint(g.Map[new PointyHexPoint(x, y)]);
	/// <summary>
	/// EasyTouch.Drag runs start, move and drop in one call.
	/// </summary>
	void Drag(string piece, Vector3 to) => EasyTouch.Drag(s.Piece(piece).gameObject, s.mainCam.WorldToScreenPoint(to));
	int Order(string piece) => s.Piece(piece).GetComponent<SpriteRenderer>().sortingOrder;

	[Fact]
	public void StartHidesTheNavigationAndStoresEachCellsScreenPoint() {
		Assert.Equal(0f, g.backButton.GetComponent<Image>().color.a);
		Assert.Equal(0f, g.menuButton.GetComponent<CanvasGroup>().alpha);
		int i = 0;
		// coord follows the grid's enumeration order, and each entry is that cell's piece-camera
		// screen point.
		foreach (var p in g.Grid) Assert.Equal((Vector2)s.pieceCam.WorldToScreenPoint(g.Grid[p].transform.position), g.coord[i++]);
		Assert.Equal(37, i);
	}

	[Fact]
	public void ActivityViewIsBuiltIntoTheScene() {
		Assert.NotNull(g.levels.transform.parent.GetComponent<ActivityView>());
	}

	[Fact]
	public void LoadLevelOneShowsItsButtonsTextsAndPiecesThenTheTutorial() {
		g.LoadLevel(1);
		Assert.False(EasyTouch.GetEnabled());
		s.Wait(4);
		Assert.False(Interactable(g.backButton) || g.hintButton.GetComponent<CanvasGroup>().interactable);
		Assert.True(Interactable(g.forwardButton) && Interactable(g.helpButton));
		Assert.Equal(("1", "\"First Light\"", "+", false), (g.leveltext.text, g.levelname.text, g.hintCount.text, g.levelcheck.enabled));
		Assert.Equal(1, CloudVariables.cloudLevel);
		// These are the first two authored starts in Scene.Levels.
		Assert.True(s.Piece("p1").position == Cell(0, -2) && s.Piece("p2").position == Cell(2, -2));
		Assert.True(EasyTouch.GetEnabled());
		Assert.False(g.tutorial.activeSelf);
		// Still hidden at 4 s, the tutorial shows by 7.1 s after the load.
		s.Wait(3.1f);
		Assert.True(g.tutorial.activeSelf);
	}

	[Fact]
	public void BackAndHintShowFromLevelTwoAndTheLastLevelHasNoForward() {
		Load(2);
		Assert.True(Interactable(g.backButton) && g.hintButton.GetComponent<CanvasGroup>().interactable && Interactable(g.forwardButton));
		Assert.False(Interactable(g.helpButton));
		Load(3);
		Assert.False(Interactable(g.forwardButton));
	}

	[Fact]
	public void SolvedLevelOneHasNoHelpButtonNorTutorial() {
		s.levels.list.level[0] = true;
		Load(1);
		// This makes eight seconds in all, past the 7.1 s at which an unsolved level one shows its
		// tutorial.
		s.Wait(4);
		Assert.False(Interactable(g.helpButton) || g.tutorial.activeSelf);
		Assert.True(g.levelcheck.enabled);
	}

	[Fact]
	public void AHiddenTitleFadesInAndOutButAShownOneOnlyFadesOut() {
		g.LoadLevel(1);
		s.Wait(1.2f);
		// 1.2 s after the first load, no level is on screen yet. The second load, with the title
		// already showing, has Level02 up at the same point and the title back at alpha 0.
		Assert.Null(s.Pieces);
		g.LoadLevel(2);
		s.Wait(1.2f);
		Assert.Equal("Level02(Clone)", s.Pieces.parent.name);
		Assert.Equal(0f, g.text.alpha);
	}

	[Theory, InlineData(1, 2, -1), InlineData(2, 1, 1)]
	public void TheOldLevelLeavesAndTheNewOneEntersByDirection(int from, int to, int side) {
		Load(from);
		var old = s.Pieces.parent;
		g.LoadLevel(to);
		s.Wait(0.3f);
		Assert.Equal(side, Math.Sign(old.position.x));
		s.Wait(1.8f);
		// A destroyed object compares equal to null through Object's ==.
		Assert.True(old == null);
		Assert.Equal(-10f * side, s.Pieces.parent.position.x);
	}

	[Fact]
	public void ASavedLayoutIsRestoredAndAnUnsavedOneLeftAsAuthored() {
		Load(1);
		Drag("p1", Cell(0, 0));
		Load(2);
		Assert.True(s.Piece("p1").position == Cell(0, -2));
		Load(1);
		// p1 comes back at its saved cell with the sorting order 2 it got when it was picked.
		Assert.True(s.Piece("p1").position == Cell(0, 0));
		Assert.Equal(2, Order("p1"));
	}

	[Theory, InlineData(0, 1), InlineData(1, 1), InlineData(3, 3)]
	public void CloseLevelsLoadsOnlyAnotherLevel(int picked, int shown) {
		Load(1);
		g.OpenLevels();
		var panel = g.levels.GetComponent<CanvasGroup>();
		Assert.False(EasyTouch.GetEnabled());
		Assert.True(panel.interactable);
		g.CloseLevels(picked);
		s.Wait(0.6f);
		Assert.Equal(0f, panel.alpha);
		Assert.Equal(picked != 3, EasyTouch.GetEnabled());
		Assert.Equal(shown, g.GM.CurrentLevel);
	}

	[Fact]
	public void UnloadLevelTurnsTheButtonsOffAndRemovesTheLevel() {
		Load(2);
		var level = s.Pieces.parent;
		g.UnloadLevel();
		Assert.False(EasyTouch.GetEnabled());
		foreach (var b in new[] { g.menuButton, g.helpButton, g.levelsButton, g.LayersButton, g.backButton, g.forwardButton }) Assert.False(Interactable(b));
		Assert.False(g.hintButton.GetComponent<CanvasGroup>().interactable);
		s.Wait(1.1f);
		Assert.Equal(0f, g.menuButton.GetComponent<CanvasGroup>().alpha);
		Assert.True(level == null);
	}

	[Fact]
	public void ShowTutShowsOrHidesAndKillsTheTimedTutorial() {
		Load(1);
		g.ShowTut();
		var arrow = g.tutorial.transform.GetChild(1).GetComponent<DOTweenAnimation>();
		Assert.True(g.tutorial.activeSelf && arrow.playing);
		g.ShowTut(true);
		Assert.False(arrow.playing);
		// ShowTut(true) stops the arrow, and 8 s later the tutorial is still hidden, so the reveal
		// timed by the load no longer fires.
		s.Wait(8);
		Assert.False(g.tutorial.activeSelf);
	}

	[Fact]
	public void OnLevelOneAnArrowHidesOnceItsPieceLeftItsStart() {
		Load(1);
		g.ShowTut();
		Drag("p1", Cell(0, 0));
		// Child 1 hides once p1 has left its start, while child 2 stays shown.
		Assert.False(g.tutorial.transform.GetChild(1).gameObject.activeSelf);
		Assert.True(g.tutorial.transform.GetChild(2).gameObject.activeSelf);
	}

	[Theory, InlineData(false, 2), InlineData(true, 1)]
	public void PickingAPieceRaisesItUnlessLayersAreLocked(bool locked, int order) {
		Load(1);
		if (locked) g.LayerL();
		Drag("p1", Cell(0, 0));
		Assert.Equal(1, g.SfxPick.plays);
		Assert.Equal(order, Order("p1"));
	}

	[Fact]
	public void LayerLTogglesTheLockAndItsIcon() {
		g.LayerL();
		Assert.True(GetClosestCell.LayerLocked && g.Lock.enabled);
		g.LayerL();
		Assert.False(GetClosestCell.LayerLocked || g.Lock.enabled);
	}

	[Fact]
	public void DroppingAPieceSnapsItSavesTheLayoutAndAsksForTheCheck() {
		Load(1);
		// An offset of (0.3, 0.2) stays inside cell (1, 0), as cells are about 1.04 wide and rows
		// are 0.9 apart, so the drop snaps to the cell's centre.
		Drag("p1", Cell(1, 0) + new Vector3(0.3f, 0.2f, 0));
		Assert.True(s.Piece("p1").position == Cell(1, 0));
		var saved = s.levels.saveLocation.level[0].pieces[0];
		Assert.True(saved.pieces == (Vector2)Cell(1, 0));
		Assert.Equal(2, saved.layer);
		// The drop leaves the check pending: Grab's flag is set and the piece camera stays on
		// until the next frame.
		Assert.True(Grab.grab && s.pieceCam.enabled);
	}

	[Fact]
	public void ADragIsIgnoredWhileTouchIsOff() {
		Load(1);
		g.OpenLevels();
		Drag("p1", Cell(0, 0));
		Assert.True(s.Piece("p1").position == Cell(0, -2));
		Assert.Equal(0, g.SfxPick.plays);
	}

	[Theory, InlineData(1f, true), InlineData(0.5f, false)]
	public void TheCheckComparesThePaintedFrameWithTheLevelsAnswer(float share, bool solved) {
		Load(1);
		var answer = new Vector3(6.999831f, 7.748466f, 11.93266f) * (share / 12);
		// Paints the same colour at the first 12 cell points, each shifted 6 px to the right;
		// share 1 counts as solved and 0.5 does not.
		for (int i = 0; i < 12; i++) s.Paint((int)g.coord[i].x + 6, (int)g.coord[i].y, new Color(answer.x, answer.y, answer.z, 1));
		Drag("p1", Cell(0, 0));
		// One frame runs the piece camera's OnPostRender, which does the check and switches the
		// camera off again.
		s.Frame();
		Assert.Equal(solved, s.levels.list.level[0]);
		Assert.Equal(solved, g.levelcheck.enabled);
		Assert.False(Grab.grab || s.pieceCam.enabled);
		s.Wait(2);
		// Child 0 is the level's Background: it is faded out after a solve and left opaque
		// otherwise.
		Assert.Equal(solved ? 0f : 1f, s.Pieces.parent.GetChild(0).GetComponent<SpriteRenderer>().color.a);
	}

	[Fact]
	public void HintMovesTheFirstMisplacedPieceAndSpendsOneHint() {
		Load(1);
		g.AddHint(3);
		Assert.Equal("3", g.hintCount.text);
		g.Hint();
		s.Wait(0.7f);
		var spot = s.levels.hintLocation.level[0].pieces[0].pieces;
		Assert.True((Vector2)s.Piece("p1").position == spot && s.levels.saveLocation.level[0].pieces[0].pieces == spot);
		Assert.Equal("2", g.hintCount.text);
		g.Hint();
		s.Wait(0.7f);
		// Three hints from 3 leave 1, so one of them spends nothing; level one has only two
		// pieces.
		g.Hint();
		s.Wait(0.7f);
		Assert.Equal(1, CloudVariables.hints);
		// Moving the Pieces object, and p2 within it, checks that the hint works in local
		// coordinates: p2 must end at its spot relative to Pieces.
		s.Pieces.localPosition = Cell(2, 0);
		s.Piece("p2").localPosition = Vector3.zero;
		g.Hint();
		s.Wait(0.7f);
		Assert.True((Vector2)s.Piece("p2").localPosition == s.levels.hintLocation.level[0].pieces[1].pieces);
	}

	[Theory, InlineData(true), InlineData(false)]
	public void HintWithoutHintsOpensThePurchaseMenuOnlyWhileTouchIsOn(bool touch) {
		Load(1);
		if (!touch) g.OpenLevels();
		g.Hint();
		// With touch off, here because the levels panel is open, the purchase menu stays shut.
		Assert.Equal(touch, g.IAPMenu.GetComponent<CanvasGroup>().interactable);
	}

	[Fact]
	public void ThePurchaseMenuOpensAndCloses() {
		Load(1);
		g.OpenIAP();
		var menu = g.IAPMenu.GetComponent<CanvasGroup>();
		Assert.False(EasyTouch.GetEnabled());
		Assert.True(menu.interactable && menu.blocksRaycasts);
		g.CloseIAP();
		Assert.False(menu.interactable || menu.blocksRaycasts);
		s.Wait(0.6f);
		Assert.Equal(0f, menu.alpha);
		Assert.True(EasyTouch.GetEnabled());
	}

	[Fact]
	public void NonDrawingGraphicStaysCleanAndDrawsNothing() {
		var graphic = g.levels.GetComponent<NonDrawingGraphic>();
		graphic.color = new Color(1, 0, 0, 1);
		// Unlike the base Graphic, which marks itself dirty and adds four vertices,
		// NonDrawingGraphic stays clean and builds an empty mesh.
		Assert.False(graphic.dirty);
		graphic.Rebuild();
		Assert.Empty(graphic.mesh.vertices);
	}
}
