using System;
using UnityEngine;

public class LevelsJSON : MonoBehaviour {
	public string[] levelNames;
	public LevelList list;
	public LevelLocations saveLocation, hintLocation;

	[Serializable]
	public class LevelList {
		public bool[] level;
	}

	[Serializable]
	public class LevelLocations {
		public Level[] level;
	}

	[Serializable]
	public class Level {
		public Piece[] pieces;
	}

	// In saveLocation layer is the saved sorting order (0 while nothing is saved); in hintLocation it is the piece's 1-based child index.
	[Serializable]
	public class Piece {
		public Vector2 pieces;
		public int layer;
	}
}
