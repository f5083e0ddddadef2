// The player (does Unity's part): the game's start, its real-time loop and the user's commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using StandIn;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>Resets the engine, registers the scenes and loads the first one.</summary>
        public static void Boot(string scene)
        {
            Engine.Reset();
            Scenes.RegisterAll();
            Engine.LoadSceneNow(scene);
        }

        public static int Main(string[] args)
        {
            Boot(args.Length > 0 ? args[0] : "1_CityMenu");
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Commands commands = new Commands();
            Pending current = null;
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!Engine.QuitRequested)
            {
                if (current == null && !Engine.StartsPending)
                {
                    if (lines.TryTake(out string line)) current = commands.Begin(line);
                    else if (lines.IsCompleted) Application.Quit();
                }
                double now = clock.Elapsed.TotalSeconds;
                float dt = (float)(now - last);
                last = now;
                Engine.Step(dt);
                if (current != null && (current.Seconds -= dt) <= 0f)
                {
                    current.End?.Invoke();
                    current = null;
                }
                double sleep = FrameTime - (clock.Elapsed.TotalSeconds - now);
                if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
            }
            return 0;
        }

        /// <summary>Runs a command on a simulated clock: the tests' way of playing.</summary>
        public static void Run(Commands commands, string line)
        {
            Engine.SimulatedClock = true;
            while (Engine.StartsPending && !Engine.QuitRequested) Engine.Step(FrameTime);
            Pending p = commands.Begin(line);
            do
            {
                Engine.Step(FrameTime);
                p.Seconds -= FrameTime;
            }
            while (p.Seconds > 1e-4f && !Engine.QuitRequested);
            p.End?.Invoke();
        }
    }
}
