// Stand-in of Android.OS, Android.Net and Android.Provider: the launcher's main thread is the UI
// thread, and Handler, RunOnUiThread and the SynchronizationContext post to its queue.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public class Bundle
    {
    }

    public class Handler
    {
        /// <summary>
        /// Every handler posts to the one UI queue here, whereas an Android Handler posts to the
        /// looper of the thread that created it.
        /// </summary>
        public void PostDelayed(Action action, long delayMillis) => Looper.Post(action, delayMillis);
    }

    /// <summary>
    /// The UI thread's message queue. Prepare makes the calling thread the UI thread; Loop runs
    /// the queued actions as they come due.
    /// </summary>
    public static class Looper
    {
        private static readonly object Gate = new object();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static readonly List<(long Due, long Order, Action Action)> Queue = new List<(long, long, Action)>();
        private static long _order;
        private static Thread _uiThread;

        public static bool IsUiThread => Thread.CurrentThread == _uiThread;

        /// <summary>
        /// A second call clears the queue and moves the UI thread in this stub, whereas Android
        /// throws when a thread prepares a looper twice.
        /// </summary>
        public static void Prepare()
        {
            lock (Gate)
            {
                Queue.Clear();
                _uiThread = Thread.CurrentThread;
            }

            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
        }

        public static void Post(Action action, long delayMillis)
        {
            lock (Gate)
            {
                Queue.Add((Clock.ElapsedMilliseconds + delayMillis, _order++, action));
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>
        /// Runs what is due now, then goes on running what comes due for the given time.
        /// </summary>
        public static void Loop(int millis)
        {
            var end = Clock.ElapsedMilliseconds + millis;
            while (true)
            {
                Action next = null;
                lock (Gate)
                {
                    var now = Clock.ElapsedMilliseconds;
                    var dueIndex = -1;
                    var wakeUp = end;
                    for (var i = 0; i < Queue.Count; i++)
                    {
                        if (Queue[i].Due <= now && (dueIndex < 0 || Queue[i].Order < Queue[dueIndex].Order))
                        {
                            dueIndex = i;
                        }

                        wakeUp = Math.Min(wakeUp, Queue[i].Due);
                    }

                    if (dueIndex >= 0)
                    {
                        next = Queue[dueIndex].Action;
                        Queue.RemoveAt(dueIndex);
                    }
                    else if (now >= end)
                    {
                        return;
                    }
                    else
                    {
                        Monitor.Wait(Gate, (int)Math.Max(1, wakeUp - now));
                        continue;
                    }
                }

                next();
            }
        }

        private class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Looper.Post(() => d(state), 0);
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// The parts are joined without encoding, unlike Android, which encodes the scheme-specific
        /// part and the fragment.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}
