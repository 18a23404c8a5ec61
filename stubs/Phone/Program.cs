// Stand-in for the phone that hosts the app: reads one command a line from standard input and prints
// the screen after each (see README).
using System;

namespace TownshipPhone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            bool tablet = Array.IndexOf(args, "--tablet") >= 0;
            using (Phone phone = Phone.Start(tablet, Console.Out))
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                    phone.Execute(line);
            }
        }
    }
}
