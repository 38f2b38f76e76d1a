// Stand-in for the Unity engine's player loop and runtime services: the frame loop that the host
// drives, coroutines and yield instructions, Time, Debug, Application, JsonUtility and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The host's part of the engine: runs frames and clears the scene between runs.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;

        /// <summary>
        /// Certificates the device trusts beside the system's roots, as if installed on it.
        /// </summary>
        public static readonly X509Certificate2Collection trustedCertificates = new X509Certificate2Collection();

        /// <summary>
        /// One frame: Start for new scripts, Update for all, then the coroutines that may go on.
        /// </summary>
        public static void RunFrame()
        {
            List<MonoBehaviour> live = GameObject.scene.ToList().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
            foreach (MonoBehaviour behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                if (behaviour.Send("Start", null) is IEnumerator routine)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            foreach (MonoBehaviour behaviour in live.Where(b => b.isActiveAndEnabled))
            {
                behaviour.Send("Update", null);
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutines.Contains(coroutine))
                {
                    Step(coroutine);
                }
            }
            frameCount++;
            Time.time += Time.deltaTime;
        }

        /// <summary>
        /// Runs frames until the condition holds (true) or the seconds of real time pass (false).
        /// </summary>
        public static bool RunFrames(Func<bool> until, float seconds = 20f)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                RunFrame();
                if (until())
                {
                    return true;
                }
                Thread.Sleep(1);
            }
            return false;
        }

        /// <summary>
        /// Destroys every scene object and resets time, the loaded scene and what was recorded.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.scene)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            GameObject.scene.Clear();
            coroutines.Clear();
            frameCount = 0;
            Time.time = 0;
            SceneManagement.SceneManager.LoadScene("");
            Application.quitRequested = false;
            Application.openedURL = null;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Coroutine coroutine = new Coroutine { owner = owner, name = name };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Runs a coroutine until it yields something to wait for; a nested IEnumerator runs in place.
        /// </summary>
        static void Step(Coroutine coroutine)
        {
            while (coroutines.Contains(coroutine) && (coroutine.wait == null || coroutine.wait()))
            {
                coroutine.wait = null;
                IEnumerator top = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    more = false;
                    coroutine.stack.Clear();
                }
                if (!more)
                {
                    if (coroutine.stack.Count > 0)
                    {
                        coroutine.stack.Pop();
                    }
                    if (coroutine.stack.Count == 0)
                    {
                        coroutine.done = true;
                        coroutines.Remove(coroutine);
                        return;
                    }
                    continue;
                }
                coroutine.wait = WaitFor(top.Current);
                if (top.Current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                }
            }
        }

        static Func<bool> WaitFor(object yielded)
        {
            int frame = frameCount;
            switch (yielded)
            {
                case IEnumerator _:
                    return null;
                case WaitForSeconds seconds:
                    float until = Time.time + seconds.seconds;
                    return () => Time.time >= until;
                case AsyncOperation operation:
                    return () => operation.isDone;
                case CustomYieldInstruction instruction:
                    return () => !instruction.keepWaiting;
                case Coroutine other:
                    return () => other.done;
                default:
                    return () => frameCount > frame;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> wait;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>
    /// A running load or request; a coroutine that yields it resumes once it is done.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    public static class Time
    {
        /// <summary>Seconds of game time, advanced by deltaTime each frame.</summary>
        public static float time { get; internal set; }

        /// <summary>Game time of one frame; the host may change it.</summary>
        public static float deltaTime { get; set; } = 1f / 30f;
    }

    public enum LogType
    {
        Error = 0,
        Log = 3
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            (type == LogType.Error ? Console.Error : Console.Out).WriteLine(text);
            Application.logMessageReceived?.Invoke(text, "", type);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    /// <summary>
    /// The player's settings and services; the host sets them and reads what Quit and OpenURL did.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static LogCallback logMessageReceived;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string dataPath { get; set; } = System.IO.Path.GetFullPath("Data");
        public static string persistentDataPath { get; set; } = System.IO.Path.GetFullPath("PersistentData");
        public static string streamingAssetsPath { get; set; } = System.IO.Path.GetFullPath("StreamingAssets");

        /// <summary>Set once Quit was called.</summary>
        public static bool quitRequested;

        /// <summary>The last URL handed to OpenURL.</summary>
        public static string openedURL;

        public static void Quit()
        {
            quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            openedURL = url;
        }
    }

    /// <summary>
    /// Public fields to and from compact JSON, in declaration order, non-ASCII left as it is.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// Records the scene that was asked for; no scene content is loaded here.
    /// </summary>
    public static class SceneManager
    {
        static Scene active;

        public static void LoadScene(string sceneName)
        {
            active = new Scene { name = sceneName };
        }

        public static Scene GetActiveScene()
        {
            return active;
        }
    }
}
