using PenalTycoon.Core.Geometry;

namespace PenalTycoon.Core.ECS.Component;
/// <summary>
/// Component holding a RotationValue; Clone copies that value so the clone never shares it.
/// </summary>
public class Rotation(RotationValue rotationValue) : CloneableComponent<Rotation>
{
	public RotationValue RotationValue = rotationValue;

	public override Rotation Clone()
	{
		return new Rotation(new(this.RotationValue));
	}
}
