using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// Starts the game as the Unity player would, then reads commands from standard input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "example-data");
            Host.Setup(data);
            Host.Boot();
            Console.WriteLine(Host.Status());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Host.Run(line, Console.Out)) break;
            }
        }
    }
}
