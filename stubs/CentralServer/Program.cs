// Stand-in: a small working replacement for the central restaurant server. It runs the project's
// own Shark.Net Fat server on this machine and answers the requests that terminals send to it,
// from the shop in its data file.
using System;
using System.IO;
using System.Threading;
using Shark;
using Shark.Net;
using Shark.Net.Protocols;

namespace CentralServer
{
    static class Program
    {
        /// <summary>
        /// CentralServer [--data shop.xml]: serves on port 2017 until Ctrl-C or the end of its input.
        /// CentralServer token TTT-mmm: prints the server token that activates emergency mode for the
        /// key that a terminal shows.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "token")
            {
                int? token = Emergency.Token(args[1], DateTime.UtcNow);
                Console.WriteLine(token?.ToString() ?? "not a key: " + args[1]);
                return token == null ? 1 : 0;
            }

            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shop.xml");
            for (int i = 0; i + 1 < args.Length; i += 2)
                if (args[i] == "--data") data = args[i + 1];

            // Only this program's own services are served, not those of the terminal's assemblies.
            Framework.AutoLoadComponents = false;
            Framework.DataDirectory = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(data)), "central-data");
            Directory.CreateDirectory(Framework.DataDirectory);
            Shop.Load(data);

            Server<Fat>.Ports = new[] { 2017 };
            Framework.Start();
            RegisterInstructionCodes();
            while (!Server<Fat>.IsAcceptingSocket)
                Thread.Sleep(100);
            Console.WriteLine("Central server accepting on port " + Server<Fat>.Port + ", shop " + Shop.Current.Name);

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();

            Framework.Stop();
            // The framework's task operators start and end background threads all the time; the
            // runtime's abort of them when Main returns can meet one while it starts, which crashes
            // mono. Environment.Exit suspends them instead.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// The instruction codes of the terminals' packages are the ones their assembly declares;
        /// only those are read from it, after the start, so that none of its services run here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void RegisterInstructionCodes()
        {
            typeof(POS.Data.Synchronization.SyncRequest).Assembly.GetCustomAttributes(typeof(POS.Data.Synchronization.SyncInstructionContract), false);
        }
    }
}
