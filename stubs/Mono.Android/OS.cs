// Stand-in for Android.OS of Mono.Android: Bundle (the key-value store of states and intent extras), Build.VERSION,
// Environment's directory names, and the main thread's Looper.
namespace Android.OS
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public void PutString(string key, string value) => values[key] = value;

        public void PutInt(string key, int value) => values[key] = value;

        public void PutStringArrayList(string key, IList<string> value) => values[key] = new List<string>(value);

        public void PutSerializable(string key, Java.Lang.Object value) => values[key] = value;

        public string GetString(string key) => Get(key) as string;

        public int GetInt(string key, int defaultValue = 0) => Get(key) is int value ? value : defaultValue;

        public IList<string> GetStringArrayList(string key) => Get(key) as IList<string>;

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The Android version the phone runs (Android.StandIn.Phone.Version).</summary>
            public static BuildVersionCodes SdkInt => Android.StandIn.Phone.Version;

            /// <summary>
            /// This stays 11 even when Phone.Version changes SdkInt. On a device it names the
            /// release the device runs.
            /// </summary>
            public static string Release => "11";
        }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static string DirectoryDocuments => "Documents";

        public static string DirectoryPictures => "Pictures";
    }

    /// <summary>A thread's message loop. The phone has one: the main (UI) thread, where activities live.</summary>
    public sealed class Looper
    {
        private static readonly Lazy<Looper> main = new Lazy<Looper>(() => new Looper());
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private int pending;

        private Looper()
        {
            // The main thread here is a background thread started on the first use of MainLooper.
            // On Android it is the process's first thread, which runs before any app code.
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public static Looper MainLooper => main.Value;

        public Thread Thread { get; }

        /// <summary>True when nothing is queued or running on this looper.</summary>
        public bool IsIdle => Volatile.Read(ref pending) == 0;

        public static Looper MyLooper() => main.IsValueCreated && main.Value.Thread == Thread.CurrentThread ? main.Value : null;

        internal void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // On a phone the app would crash; here the phone reports it and goes on.
                    Android.StandIn.Phone.ReportCrash(ex);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.Thread == Thread.CurrentThread)
                {
                    d(state);
                    return;
                }

                using var done = new ManualResetEventSlim();
                looper.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
