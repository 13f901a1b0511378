/*
 * Defines the namespaced IDs under which Bootstrapper registers its four prefabs, all in the Base
 * content namespace.
 */
using PenalTycoon.Core;

namespace PenalTycoon.Base
{
  public static class PrefabIds
  {
    /// <summary>
    /// Each Id comes from nameof of its own field, so renaming a field also changes the ID
    /// registered under it.
    /// </summary>
    public static NamespacedId Renderable = new()
    {
      Namespace = Constants.BaseContentNamespace,
      Id = nameof(Renderable),
    };

    public static NamespacedId Flooring = new()
    {
      Namespace = Constants.BaseContentNamespace,
      Id = nameof(Flooring),
    };

    public static NamespacedId Wall = new()
    {
      Namespace = Constants.BaseContentNamespace,
      Id = nameof(Wall),
    };
    
    public static NamespacedId LabelledZone = new()
    {
      Namespace = Constants.BaseContentNamespace,
      Id = nameof(LabelledZone),
    };
  }
}
