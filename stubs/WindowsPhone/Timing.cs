// Stand-in for the Windows Phone platform: the UI thread's timers (DispatcherTimer) and
// Storyboard, which here only times its Duration and then raises Completed.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;

namespace System.Windows.Threading
{
    // The phone's one UI thread: timed work waits here and runs in order, on the real clock,
    // while the host waits (Emulator.Wait).
    internal static class UiThread
    {
        internal class Job
        {
            public TimeSpan Due;
            public Action Work;
        }

        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly List<Job> queue = new List<Job>();

        public static Job Schedule(TimeSpan delay, Action work)
        {
            var job = new Job { Due = clock.Elapsed + delay, Work = work };
            queue.Add(job);
            return job;
        }

        public static void Cancel(Job job) => queue.Remove(job);

        public static void Clear() => queue.Clear();

        // Runs the work that falls due within the span; an exception leaves the rest waiting.
        public static void RunFor(TimeSpan span)
        {
            var end = clock.Elapsed + span;
            while (true)
            {
                var next = queue.OrderBy(j => j.Due).FirstOrDefault();
                var until = next == null || next.Due > end ? end : next.Due;
                if (until > clock.Elapsed)
                    System.Threading.Thread.Sleep(until - clock.Elapsed);
                if (until == end)
                    return;
                queue.Remove(next);
                next.Work();
            }
        }
    }

    public class DispatcherTimer
    {
        UiThread.Job job;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled => job != null;

        public event EventHandler Tick;

        public void Start()
        {
            UiThread.Cancel(job);
            job = UiThread.Schedule(Interval, OnTick);
        }

        public void Stop()
        {
            UiThread.Cancel(job);
            job = null;
        }

        void OnTick()
        {
            job = UiThread.Schedule(Interval, OnTick);
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Media.Animation
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }

        public TimeSpan TimeSpan { get; }

        public static implicit operator Duration(TimeSpan timeSpan) => new Duration(timeSpan);
        public static Duration operator +(Duration a, Duration b) => new Duration(a.TimeSpan + b.TimeSpan);
        public static Duration operator -(Duration a, Duration b) => new Duration(a.TimeSpan - b.TimeSpan);
        public static bool operator <(Duration a, Duration b) => a.TimeSpan < b.TimeSpan;
        public static bool operator >(Duration a, Duration b) => a.TimeSpan > b.TimeSpan;
        public static bool operator <=(Duration a, Duration b) => a.TimeSpan <= b.TimeSpan;
        public static bool operator >=(Duration a, Duration b) => a.TimeSpan >= b.TimeSpan;
    }

    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        public event EventHandler Completed;

        internal void OnCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    // Animates nothing: Begin raises Completed once its Duration has passed; Stop cancels that.
    public class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = new DependencyProperty(typeof(string));

        UiThread.Job job;

        public void Begin()
        {
            Stop();
            job = UiThread.Schedule(Duration.TimeSpan, () => { job = null; OnCompleted(); });
        }

        public void Stop()
        {
            UiThread.Cancel(job);
            job = null;
        }
    }
}
