using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A run of the game on a simulated clock: a scene, the user's commands, the log, and maybe the server.</summary>
    public sealed class Play : IDisposable
    {
        public readonly List<string> Log = new List<string>();
        public readonly Commands Commands = new Commands { Out = new StringWriter() };
        public readonly string DataDir;
        public string ServerUrl;
        private WebApplication server;

        public Play(string scene, bool withServer = false, string dataDir = null)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "city-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("CITY_DATA", DataDir);
            Environment.SetEnvironmentVariable("CITY_MOBILE", null);
            Environment.SetEnvironmentVariable("CITY_SERVER", null);
            if (withServer) StartServer();
            Debug.Logged += OnLog;
            Application.UrlOpened += OnLog;
            Player.Program.Boot(scene);
        }

        public void StartServer()
        {
            // On the thread pool: the engine's SynchronizationContext is pumped only by frames, so awaits here would deadlock.
            (server, ServerUrl) = Task.Run(GameServerApp.StartAsync).GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("CITY_SERVER", ServerUrl);
        }

        public void StopServer()
        {
            Task.Run(() => server?.StopAsync() ?? Task.CompletedTask).GetAwaiter().GetResult();
            server = null;
        }

        private void OnLog(LogType type, string text) { Log.Add(text); }
        private void OnLog(string line) { Log.Add(line); }

        public void Run(params string[] lines)
        {
            foreach (string line in lines) Player.Program.Run(Commands, line);
        }

        public string Show(string path) { return Commands.Show(path); }
        /// <summary>The texts that `show` prints under a path, in its order.</summary>
        public string[] Texts(string path) { return Regex.Matches(Show(path), "text=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray(); }
        /// <summary>How many root objects of that name are in the scene.</summary>
        public int Roots(string name) { return Show(null).Split('\n').Count(l => l.TrimEnd() == name); }
        public GameObject Find(string path) { return Commands.Find(path); }
        public T Get<T>(string path) { return Find(path).GetComponent<T>(); }
        public bool Logged(string text) { return Log.Any(l => l.Contains(text)); }
        public int Count(string text) { return Log.Count(l => l.Contains(text)); }

        public void Dispose()
        {
            Debug.Logged -= OnLog;
            Application.UrlOpened -= OnLog;
            StopServer();
            Environment.SetEnvironmentVariable("CITY_SERVER", null);
        }
    }
}
