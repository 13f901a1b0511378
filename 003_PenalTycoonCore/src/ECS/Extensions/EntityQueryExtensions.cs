/*
 * Lazily filters entities to those with nothing stored under exactly T; base-type matches don't
 * count.
 */
using System.Collections.Generic;
namespace PenalTycoon.Core.ECS.Extensions;
public static class EntityQueryExtensions
{
	public static IEnumerable<Entity> Without<T>(this IEnumerable<Entity> source) where T : IComponent
	{
		foreach (var entity in source)
		{
			if (!entity.Has<T>())
			{
				yield return entity;
			}
		}
	}
}
