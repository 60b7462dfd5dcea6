// The phone stand-in's start (README: dotnet run --project stubs/Device): commands from standard input.
using System;

namespace LocalDevice
{
    /// <summary>The start: the phone with the app, commands from standard input (typed or piped).</summary>
    static class Program
    {
        static int Main()
        {
            Phone.Echo = Console.WriteLine;
            try
            {
                Phone.Start();
            }
            catch (Exception X)
            {
                Console.WriteLine("[device] the app did not start: " + X);
                return 1;
            }
            Phone.Do("show");
            Console.WriteLine(">");
            string Line;
            while (Phone.Running && (Line = Console.ReadLine()) != null)
            {
                if (Line.Trim() == "")
                    continue;
                Phone.Do(Line);
                Console.WriteLine(">");
            }
            if (Phone.Running)
                Phone.Do("quit");
            return 0;
        }
    }
}
