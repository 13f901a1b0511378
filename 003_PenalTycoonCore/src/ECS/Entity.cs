/*
 * Stores components under the exact type argument given to Add, plus an index from each base class
 * and interface of that type to the components filed there. Add and Remove keep both maps in step;
 * Get and plain Has read the exact map, while GetAll and base-type Has read the index. Disposing
 * asks the owning World to drop the entity once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PenalTycoon.Core.ECS;
public class Entity(World world) : IDisposable
{
	private readonly World _world = world;
	private readonly Dictionary<Type, IComponent> _components = [];
	/// <summary>
	/// Index keys include the key type, object and IComponent, so GetAll&lt;IComponent&gt;() yields
	/// every component.
	/// </summary>
	private readonly Dictionary<Type, List<IComponent>> _componentsByBaseTypes = [];
	public readonly Guid Id = Guid.NewGuid();

	public override string ToString()
	{
		var strings = _components.Values.Select(x => x.ToString()).ToList();
		var components = string.Join(", ", strings);
		return $"Entity ID = {Id}, Components = [{components}]";
	}

	public void Add<T>(T component) where T : IComponent
	{
		// Keyed by the static T: Add<IComponent>(position) files a Position under IComponent, not
		// under Position.
		var type = typeof(T);
		// A component already held under T is replaced, so it leaves the base-type index too.
		Remove<T>();
		// Cloneable components are copied, so later edits to the caller's object don't reach the
		// entity.
		if (component is ICloneableComponent cloneable)
		{
			component = (T)cloneable.CloneUntyped();
		}
		_components[type] = component;
		var baseTypes = GetBaseTypesAndInterfaces(type);
		foreach (var baseType in baseTypes)
		{
			if (!_componentsByBaseTypes.ContainsKey(baseType))
			{
				_componentsByBaseTypes[baseType] = [];
			}
			// Contains uses Equals, so a value-equal component already listed isn't added again.
			if (!_componentsByBaseTypes[baseType].Contains(component))
			{
				_componentsByBaseTypes[baseType].Add(component);
			}
		}
	}

	public void Remove<T>() where T : IComponent
	{
		var type = typeof(T);
		if (!_components.TryGetValue(type, out IComponent? component))
		{
			return;
		}

		var baseTypes = GetBaseTypesAndInterfaces(type);
		var keysToRemove = new List<Type>();
		foreach (var baseType in baseTypes)
		{
			_componentsByBaseTypes[baseType].Remove(component);
			// Empty lists are dropped because base-type Has tests only the keys and would still
			// see the removed type.
			if (_componentsByBaseTypes[baseType].Count == 0)
			{
				keysToRemove.Add(baseType);
			}
		}
		foreach (var key in keysToRemove)
		{
			_componentsByBaseTypes.Remove(key);
		}

		_components.Remove(type);
	}

	public bool Has<T>(bool lookupBaseTypes = false) where T : IComponent
	{
		return Has(typeof(T), lookupBaseTypes);
	}

	public bool Has(Type componentType, bool lookupBaseTypes = false)
	{
		if (_components.ContainsKey(componentType))
		{
			return true;
		}
		if (!lookupBaseTypes)
		{
			return false;
		}
		var baseTypes = _componentsByBaseTypes.Keys;
		foreach (var baseType in baseTypes)
		{
			// Matches when an indexed type is, derives from or implements componentType, e.g.
			// Has<IComponent>(true) for any component.
			if (componentType.IsAssignableFrom(baseType))
			{
				return true;
			}
		}
		return false;
	}

	public T Get<T>() where T : IComponent
	{
		if (_components.TryGetValue(typeof(T), out IComponent? component))
		{
			return (T)component;
		}
		throw new KeyNotFoundException($"Component '{typeof(T)}' not found in entity {Id}.");
	}

	/// <summary>
	/// Yields lazily from the live list, so changing the entity mid-enumeration can throw; an
	/// unknown T yields nothing.
	/// </summary>
	public IEnumerable<T> GetAll<T>() where T : IComponent
	{
		if (_componentsByBaseTypes.TryGetValue(typeof(T), out List<IComponent>? components))
		{
			foreach (var component in components)
			{
				yield return (T)component;
			}
		}
	}

	private ISet<Type> GetBaseTypesAndInterfaces(Type type)
	{
		ISet<Type> baseTypes = new HashSet<Type>();
		Type? current = type;

		while (current is not null)
		{
			var interfaces = current
				.FindInterfaces((Type i, object _) => true, null)
				.ToList();
			foreach (var @interface in interfaces)
			{
				baseTypes.Add(@interface);
			}
			baseTypes.Add(current);

			current = current.BaseType;
		}
		return baseTypes;
	}

	#region IDisposable

	private bool disposedValue;

	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			if (disposing)
			{
				this._world.RemoveEntity(this);
			}

			disposedValue = true;
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	#endregion IDisposable
}
