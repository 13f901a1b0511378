/*
 * Width and height component with value equality and hashing over both fields; Clone returns a
 * separate copy, which Entity.Add stores instead of the caller's instance.
 */
using System;

namespace PenalTycoon.Core.ECS.Component;
public class Size : CloneableComponent<Size>, IEquatable<Size>
{
	public required int Width;
	public required int Height;

	public override bool Equals(object? obj)
	{
		return Equals(obj as Size);
	}

	public bool Equals(Size? other)
	{
		if (other is null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		return Width == other.Width && Height == other.Height;
	}

	public override int GetHashCode()
	{
		return (Width, Height).GetHashCode();
	}

	public override string ToString()
	{
		// Renders as "[WxH]", e.g. "[3x2]" for Width 3, Height 2.
		return $"[{Width}x{Height}]";
	}

	public override Size Clone()
	{
		return new Size() { Width = Width, Height = Height };
	}
}
