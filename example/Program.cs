// The example host: boots, hosts (or serves with `-- server`), steps frames in real time and runs each stdin line
// through the console, printing the response; it quits at the end of input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using ZenleVia.Util.UniTerminal;

namespace ZenleVia.PlanetFactory.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool server = args.Contains("server");
            var lines = new BlockingCollection<string>();
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); })
                { IsBackground = true }.Start();

            GameHost.Boot();
            if (!StepUntil(() => GameHost.GameSceneUp))
            {
                Console.Error.WriteLine("The game scene did not open.");
                return 1;
            }
            GameHost.Start(server);
            StepUntil(() => server || PlayerManager.Instance.GetLocalPlayer() != null);

            while (!lines.IsCompleted)
            {
                while (lines.TryTake(out string line))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    var (message, success) = UniTerminal.Execute(line);
                    Console.WriteLine($"{(success ? "OK" : "FAILED")}: {message}");
                }
                Frame();
            }

            // Quitting disables the scene's behaviours (the shutdown handler stops the network) and destroys the
            // objects; no frame runs after.
            var roots = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null).ToArray();
            foreach (var root in roots) if (root) root.gameObject.SetActive(false);
            foreach (var root in roots) if (root) UnityEngine.Object.DestroyImmediate(root.gameObject);
            return 0;
        }

        static readonly Stopwatch clock = Stopwatch.StartNew();

        static void Frame()
        {
            EngineLoop.Step();
            double due = EngineLoop.DeltaTime * 1000 * Time.frameCount - clock.Elapsed.TotalMilliseconds;
            if (due > 0) Thread.Sleep((int)due);
        }

        static bool StepUntil(Func<bool> condition)
        {
            for (int i = 0; i < 1200 && !condition(); i++) Frame();
            return condition();
        }
    }
}
