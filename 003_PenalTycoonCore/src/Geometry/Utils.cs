/*
 * Rotates a rectangle's four corners about its top-left corner and returns the axis-aligned box
 * enclosing them; rect.X and rect.Y are not used in the rotation.
 */
using System;
using System.Linq;
using System.Numerics;

namespace PenalTycoon.Core.Geometry;

public class Utils
{
	public static void RotateRectangle(Rectangle rect, float radians, out Vector2 rotatedTopLeft, out Vector2 rotatedTopRight, out Vector2 rotatedBottomRight, out Vector2 rotatedBottomLeft)
	{
		Vector2 topLeft = new(0, 0);
		Vector2 topRight = new(rect.Width, 0);
		Vector2 bottomRight = new(rect.Width, rect.Height);
		Vector2 bottomLeft = new(0, rect.Height);

		rotatedTopLeft = RotatePoint(topLeft, radians);
		rotatedTopRight = RotatePoint(topRight, radians);
		rotatedBottomRight = RotatePoint(bottomRight, radians);
		rotatedBottomLeft = RotatePoint(bottomLeft, radians);
	}

	public static Vector2 RotatePoint(Vector2 point, float radians)
	{
		float cos = MathF.Cos(radians);
		float sin = MathF.Sin(radians);

		// Standard 2D rotation: (1, 0) turned by PI/2 becomes about (0, 1), so with Y pointing
		// down a positive angle turns clockwise on screen.
		return new Vector2(
			point.X * cos - point.Y * sin,
			point.X * sin + point.Y * cos
		);
	}

	public static Rectangle BoundRotatedRectangle(Vector2 rotatedTopLeft, Vector2 rotatedTopRight, Vector2 rotatedBottomRight, Vector2 rotatedBottomLeft)
	{
		float x0 = new float[] { rotatedTopLeft.X, rotatedTopRight.X, rotatedBottomRight.X, rotatedBottomLeft.X }.Min();
		float y0 = new float[] { rotatedTopLeft.Y, rotatedTopRight.Y, rotatedBottomRight.Y, rotatedBottomLeft.Y }.Min();
		float x1 = new float[] { rotatedTopLeft.X, rotatedTopRight.X, rotatedBottomRight.X, rotatedBottomLeft.X }.Max();
		float y1 = new float[] { rotatedTopLeft.Y, rotatedTopRight.Y, rotatedBottomRight.Y, rotatedBottomLeft.Y }.Max();

		// For a 100x50 rectangle turned by PI/2 the corners span about 50 across and 100 down,
		// giving Width 50 and Height 100; the uint casts drop fractions.
		float width = x1 - x0;
		float height = y1 - y0;

		return new Rectangle((uint)x0, (uint)y0, (uint)width, (uint)height);
	}

	/// <summary>
	/// Chains RotateRectangle and BoundRotatedRectangle in one call.
	/// </summary>
	public static Rectangle RotateAndBoundRectangle(Rectangle rect, float radians)
	{
		RotateRectangle(rect, radians, out Vector2 topLeft, out Vector2 topRight, out Vector2 bottomRight, out Vector2 bottomLeft);
		return BoundRotatedRectangle(topLeft, topRight, bottomRight, bottomLeft);
	}
}
