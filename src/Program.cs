/*
 * Entry point: constructs a Game from the command-line arguments.
 */
namespace TALBETRA
{
    class Program
    {
        static void Main(string[] args)
        {
            var g = new Game(args);
        }
    }
}
