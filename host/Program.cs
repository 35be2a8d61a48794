// The start: builds scene 0, runs it until the loading fade has cleared, then takes the player's typed commands from
// standard input, one a line (see Commands), and prints what each shows. Ends at `quit`, at the game's own quit, or at
// the end of the input.
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            Scene.Start();
            Scene.Settle();
            string line;
            while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
            {
                Console.Write(Commands.Run(line));
                if (line.Trim() == "quit") break;
            }
        }
    }
}
