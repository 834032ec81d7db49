using UnityEngine;

// Clips a convex collider polygon (counter-clockwise, in the XY plane) to the part under a water line
public static class WaterPolygonClipping
{
	private static Vector2[] clipped = new Vector2[8];

	// Keeps the part of the polygon on the right of the line from lineStart to lineEnd (below it when the line runs left to right).
	// The returned array is reused between calls; outputCount says how many of its points are the clipped polygon.
	public static Vector2[] GetIntersectedPolygon(Vector2[] polygon, int count, Vector2 lineStart, Vector2 lineEnd, out int outputCount)
	{
		if (clipped.Length < count * 2)
			clipped = new Vector2[count * 2];

		outputCount = 0;
		for (int i = 0; i < count; i++)
		{
			Vector2 current = polygon[i];
			Vector2 next = polygon[(i + 1) % count];
			float currentSide = Side(current, lineStart, lineEnd);
			float nextSide = Side(next, lineStart, lineEnd);

			if (currentSide <= 0)
				clipped[outputCount++] = current;

			if ((currentSide < 0 && nextSide > 0) || (currentSide > 0 && nextSide < 0))
				clipped[outputCount++] = Vector2.Lerp(current, next, currentSide / (currentSide - nextSide));
		}

		if (outputCount < 3)
			outputCount = 0;
		return clipped;
	}

	// Positive on the left of the directed line, negative on its right
	private static float Side(Vector2 point, Vector2 lineStart, Vector2 lineEnd)
	{
		Vector2 line = lineEnd - lineStart;
		Vector2 toPoint = point - lineStart;
		return line.x * toPoint.y - line.y * toPoint.x;
	}
}
