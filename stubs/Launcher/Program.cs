// The phone: `dotnet run --project stubs/Launcher`. Starts the app and then reads one command a line from standard
// input (a terminal or a script) until `quit` or the end of the input, printing the screen after each.
namespace Launcher
{
    using System;

    public static class Program
    {
        public static int Main(string[] args)
        {
            using var phone = new Phone(Environment.GetEnvironmentVariable(Phone.DataFolderVariable), Console.Out);
            Console.WriteLine(phone.Start());
            Console.WriteLine(Phone.Help);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }

                if (line.Trim().Length > 0)
                {
                    Console.WriteLine(phone.Execute(line));
                }
            }

            return 0;
        }
    }
}
