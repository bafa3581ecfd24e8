// Working replacement for the Gamelogic.Grids hex-grid library: a pointy-top hex grid, its map and the editor's grid builder.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gamelogic.Grids {
	// Axial coordinates: X along a row, Y the row.
	public record struct PointyHexPoint(int X, int Y);

	public class SpriteCell : MonoBehaviour { }

	public class PointyHexGrid : IEnumerable<PointyHexPoint> {
		static readonly PointyHexPoint[] directions = { new(1, 0), new(1, -1), new(0, -1), new(-1, 0), new(-1, 1), new(0, 1) };
		readonly Dictionary<PointyHexPoint, SpriteCell> cells = new Dictionary<PointyHexPoint, SpriteCell>();

		public SpriteCell this[PointyHexPoint point] { get => cells[point]; set => cells[point] = value; }

		public IEnumerable<PointyHexPoint> GetNeighbors(PointyHexPoint point) {
			foreach (var d in directions) {
				var neighbor = new PointyHexPoint(point.X + d.X, point.Y + d.Y);
				if (cells.ContainsKey(neighbor)) yield return neighbor;
			}
		}

		public IEnumerator<PointyHexPoint> GetEnumerator() => cells.Keys.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class PointyHexMap {
		readonly float width, rowHeight;

		public PointyHexMap(float cellWidth, float cellHeight) { width = cellWidth; rowHeight = cellHeight * 0.75f; }

		public Vector3 this[PointyHexPoint point] => new Vector3(width * (point.X + point.Y / 2f), rowHeight * point.Y, 0);

		// Hex rounding in cube coordinates.
		public PointyHexPoint this[Vector3 position] {
			get {
				float y = position.y / rowHeight, x = position.x / width - y / 2, z = -x - y;
				int rx = (int)MathF.Round(x), ry = (int)MathF.Round(y), rz = (int)MathF.Round(z);
				float dx = MathF.Abs(rx - x), dy = MathF.Abs(ry - y), dz = MathF.Abs(rz - z);
				if (dx > dy && dx > dz) rx = -ry - rz;
				else if (dy > dz) ry = -rx - rz;
				return new PointyHexPoint(rx, ry);
			}
		}
	}

	public class GridBehaviour<TPoint> : MonoBehaviour {
		public PointyHexGrid Grid;
		public PointyHexMap Map;

		// The grid builder's part: a hexagon of the given radius, one SpriteCell a point, as children of this object.
		public void BuildHexagon(int radius, float cellWidth, float cellHeight) {
			Grid = new PointyHexGrid();
			Map = new PointyHexMap(cellWidth, cellHeight);
			for (int y = -radius; y <= radius; y++) {
				for (int x = Math.Max(-radius, -y - radius); x <= Math.Min(radius, radius - y); x++) {
					var point = new PointyHexPoint(x, y);
					var cell = new GameObject("Cell " + x + " " + y).AddComponent<SpriteCell>();
					cell.transform.parent = transform;
					cell.transform.localPosition = Map[point];
					Grid[point] = cell;
				}
			}
		}
	}

	public static class GridBuilderUtils {
		public static Vector3 ScreenToWorld(GameObject root, Vector3 screenPoint) => root.transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(screenPoint));
	}
}
