/*
 * Holds the namespace string shared by every id this plugin declares.
 */
namespace PenalTycoon.MainContent;

public static class Constants
{
    public const string MainContentNamespace = "MainContent";
}
