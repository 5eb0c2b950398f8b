// The host: plays the Silverlight plug-in for one app, reading commands from standard input.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Host <AppAssemblyName>   (ObveNor.SLend or MenuOnly)");
                return 2;
            }
            var session = HostSession.Start(args[0]);
            Console.Write(session.StartOutput);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                Console.Write(session.Run(line));
            }
            return 0;
        }
    }
}
