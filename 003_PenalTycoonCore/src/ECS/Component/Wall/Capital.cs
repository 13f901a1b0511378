/*
 * Wall component holding a settable IsCapital flag.
 */
namespace PenalTycoon.Core.ECS.Component.Wall;
public class Capital(bool isCapital): IComponent
{
	public bool IsCapital {get; set;} = isCapital;
}
