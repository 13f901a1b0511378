/*
 * Holds the namespace string that every prefab ID here uses.
 */
namespace PenalTycoon.Base
{
  public static class Constants
  {
    public const string BaseContentNamespace = "Base";
  }
}
