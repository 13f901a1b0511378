/*
 * Creates the game, runs its loop, and disposes it on exit.
 */
using PenalTycoon.Game;

internal class Program
{
    private static void Main(string[] args)
    {
        using Game1 game = new Game1();
        game.Run();
    }
}
