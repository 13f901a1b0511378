/*
 * Sprite reference with rotation and scale; not cloneable, so Entity.Add stores this very
 * instance.
 */
using PenalTycoon.Core.Geometry;

namespace PenalTycoon.Core.ECS.Component;


public class Sprite : IComponent
{
	public NamespacedId SpriteId { get; set; }
	/// <summary>
	/// Set through the implicit conversion from RotationMode.
	/// </summary>
	public RotationValue Rotation = RotationValue.RotationMode.None;
	public float Scale = 1.0f;

	public Sprite(NamespacedId spriteId)
	{
		this.SpriteId = spriteId;
	}

	public override string ToString()
	{
		return $"Sprite ID = {this.SpriteId}";
	}
}
