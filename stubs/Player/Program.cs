// Stand-in for the Unity player: it does the engine's part and no more. It creates the app's start
// class Operator on a game object (which sends it Awake), runs the frames at the app's frame rate
// (Start, then Update and LateUpdate) and sends OnApplicationQuit on Ctrl-C or at the end of its
// input. No scene is loaded, so no screen of the app exists; the console reports the terminal's state.
using System;
using System.Diagnostics;
using System.Threading;
using Shark.Net;
using Shark.Net.Protocols;
using UnityEngine;

namespace Player
{
    static class Program
    {
        /// <summary>
        /// Player [--data folder] [--pref key=value ...]: the folder is Application.persistentDataPath,
        /// and each --pref is stored in PlayerPrefs before the app starts, as a device's settings are.
        /// </summary>
        static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data")
                    Application.persistentDataPath = System.IO.Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--pref" && args[i + 1].Contains("="))
                    PlayerPrefs.SetString(args[i + 1].Substring(0, args[i + 1].IndexOf('=')), args[i + 1].Substring(args[i + 1].IndexOf('=') + 1));
            }

            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } quit.Set(); }) { IsBackground = true }.Start();

            new GameObject("Operator").AddComponent<Operator>();

            var clock = Stopwatch.StartNew();
            double last = 0;
            bool accepting = false, synchronised = false;
            while (!quit.WaitOne(Application.targetFrameRate > 0 ? 1000 / Application.targetFrameRate : 16))
            {
                double now = clock.Elapsed.TotalSeconds;
                Engine.Frame((float)(now - last));
                last = now;

                if (!accepting && (accepting = Server<Fat>.IsAcceptingSocket))
                    Console.WriteLine("Terminal: Fat server accepting on port " + Server<Fat>.Port);
                if (!synchronised && (synchronised = RMS.Runtime.RMSTime.Synchronized))
                    Console.WriteLine("Terminal: time synchronised with the central server at " + RMS.Net.RMSCommunicator.ServerDomain + ": " + RMS.Runtime.RMSTime.UtcNow.ToString("u"));
            }

            Engine.Quit();
            return 0;
        }
    }
}
