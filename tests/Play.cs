using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            // Off the loop's SynchronizationContext, which nothing pumps while the test waits here.
            (server, ServerUrl) = Task.Run(GameServerApp.StartAsync).GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("CITY_SERVER", ServerUrl);
        }

        public void StopServer()
        {
            if (server != null) Task.Run(() => server.StopAsync()).GetAwaiter().GetResult();
            server = null;
        }

        private void OnLog(LogType type, string text) { Log.Add(text); }
        private void OnLog(string line) { Log.Add(line); }

        public void Run(params string[] lines)
        {
            foreach (string line in lines) Player.Program.Run(Commands, line);
        }

        public string Show(string path) { return Commands.Show(path); }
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
