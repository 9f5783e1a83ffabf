/*
 * Creates the game, runs its loop until it exits, then disposes it.
 */
namespace iLightrXNA
{
    static class Program
    {
        static void Main()
        {
            using (var game = new iLightrGame())
                game.Run();
        }
    }
}
