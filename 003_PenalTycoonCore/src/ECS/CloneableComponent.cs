/*
 * Lets a component return a copy of itself as its concrete type, while CloneUntyped forwards to
 * that copy for callers holding only ICloneableComponent.
 */
namespace PenalTycoon.Core.ECS;

public interface ICloneableComponent<T> : ICloneableComponent where T: ICloneableComponent<T>
{
	public new T Clone();
	IComponent ICloneableComponent.CloneUntyped()
	{
		return Clone();
	}
}

public abstract class CloneableComponent<T> : ICloneableComponent<T> where T: CloneableComponent<T>
{
	public abstract T Clone();
	IComponent ICloneableComponent.CloneUntyped()
	{
		return Clone();
	}
}
