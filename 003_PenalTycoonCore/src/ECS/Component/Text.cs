/*
 * Text component compared and hashed by its Content string; Clone makes a new Text with the same
 * content, so each entity gets its own instance.
 */
using System;
namespace PenalTycoon.Core.ECS.Component;
public class Text(string title) : CloneableComponent<Text>, IEquatable<Text>
{
	public string Content = title;

	public override bool Equals(object? obj)
	{
		return Equals(obj as Text);
	}

	public bool Equals(Text? other)
	{
		if (other is null)
		{
			return false;
		}

		if (ReferenceEquals(this, other))
		{
			return true;
		}

		return Content == other.Content;
	}

	public override int GetHashCode()
	{
		return Content.GetHashCode();
	}

	public override string ToString()
	{
		return Content;
	}

	public override Text Clone()
	{
		return new Text(Content);
	}
}
