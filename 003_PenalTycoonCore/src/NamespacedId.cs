/*
 * Two-part key written as "Namespace/Id"; Parse splits at the first slash, so any later slashes
 * stay in Id.
 */
namespace PenalTycoon.Core;

public struct NamespacedId
{
    public required string Namespace { get; init; }
    public required string Id { get; init; }
    public override string ToString()
    {
        return Namespace + "/" + Id;
    }

    public static NamespacedId Parse(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) throw new ArgumentException("Empty NamespacedId key.");
        var slash = s.IndexOf('/');
        // A missing, leading or trailing slash fails, so both parts are non-empty; for example,
        // "a/b/c" yields Namespace "a" and Id "b/c".
        if (slash <= 0 || slash == s.Length - 1)
            throw new FormatException(
                $"Invalid NamespacedId key: '{s}'. Expected 'Namespace/Id'.");
        return new NamespacedId
        {
            Namespace = s.Substring(0, slash),
            Id = s.Substring(slash + 1)
        };
    }
}
