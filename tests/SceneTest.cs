using System;
using System.IO;
using System.Linq;
using Evrotra.Sonanoka.Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evrotra.Sonanoka.Tests
{
    /// <summary>
    /// Each test runs in a fresh working folder with a cleared engine; the engine's state is
    /// static, so tests run one after another.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        readonly string Previous = Directory.GetCurrentDirectory();
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "sonanoka-" + Guid.NewGuid().ToString("N"));
        readonly StringWriter Output = new StringWriter();

        /// <summary>The update server's stand-in is looked for on a free loopback port, where only the news tests serve it.</summary>
        protected static readonly int UpdatePort;

        static SceneTest()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            UpdatePort = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Environment.SetEnvironmentVariable("UPDATE_SERVER", "http://127.0.0.1:" + UpdatePort + "/");
        }

        protected SceneTest()
        {
            Directory.CreateDirectory(Dir);
            Directory.SetCurrentDirectory(Dir);
            typeof(HighScore).GetField("Score", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Engine.Reset();
            Console.SetOut(Output);
        }

        public virtual void Dispose()
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Directory.SetCurrentDirectory(Previous);
            Directory.Delete(Dir, true);
        }

        /// <summary>Starts the player on that scene and returns what it printed.</summary>
        protected string Start(string scene)
        {
            Output.GetStringBuilder().Clear();
            Program.Start(scene);
            return Output.ToString();
        }

        /// <summary>Runs the player's commands and returns what they printed.</summary>
        protected string Run(params string[] commands)
        {
            Output.GetStringBuilder().Clear();
            foreach (var c in commands) Program.Run(c);
            return Output.ToString();
        }

        /// <summary>Turns the selector's carousel until that entry is in the centre.</summary>
        protected void Select(string description)
        {
            for (int i = 0; i < 6 && Find<UnityEngine.UI.Text>("Description").text != description; i++)
                Run("key LeftArrow", "wait 0.6");
        }

        protected static T Find<T>(string name) where T : Component
        {
            return Program.Find<T>(name);
        }

        /// <summary>A silent mono 16-bit WAV of the given length.</summary>
        protected static void Wav(string path, double seconds)
        {
            int rate = 8000, size = (int)(rate * seconds) * 2;
            var w = new BinaryWriter(File.Create(path));
            w.Write("RIFF".ToCharArray()); w.Write(36 + size); w.Write("WAVEfmt ".ToCharArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(size); w.Write(new byte[size]);
            w.Dispose();
        }

        /// <summary>A chart at 120 BPM (a beat is 0.5 s, 960 ticks) with notes given as (type, beat).</summary>
        protected static void Chart(string path, params (NoteType type, int beat)[] notes)
        {
            var chart = new Chart { MusicFile = "song.wav", Timebase = 960, BPM = 120, Note = 4, Rhythm = 4, Length = 6,
                Notes = notes.Select(n => new Note(n.type, 960, n.beat * 960)).ToList() };
            File.WriteAllText(path, JsonUtility.ToJson(chart));
        }
    }
}
