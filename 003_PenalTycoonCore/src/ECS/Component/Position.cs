/*
 * Position with X, Y and a floor level, compared and hashed by its three values, with Clone giving
 * an independent copy.
 */
using System;

namespace PenalTycoon.Core.ECS.Component;
public class Position : CloneableComponent<Position>, IEquatable<Position>
{
	public required int X;
	public required int Y;
	public required int Floor;

	public override bool Equals(object? obj)
	{
		return Equals(obj as Position);
	}

	public bool Equals(Position? other)
	{
		if (other is null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		return X == other.X && Y == other.Y && Floor == other.Floor;
	}

	public override int GetHashCode()
	{
		// Hashes the same tuple of fields that Equals compares, so equal positions share a hash
		// code.
		return (X, Y, Floor).GetHashCode();
	}

	public override string ToString()
	{
		return $"(X = {X}, Y = {Y}, Floor = {Floor})";
	}

	public override Position Clone()
	{
		return new Position() { X = X, Y = Y, Floor = Floor };
	}
}
