// Stands in for the Android system's side of an app: the main thread with its message queue (Looper) and the
// activity manager that creates activities, runs their lifecycle, keeps the back stack, delivers intents to the
// activity whose [IntentFilter] takes their scheme, and returns results to the activity that asked for them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    public static class ActivityHost
    {
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static readonly List<Activity> BackStack = new List<Activity>();
        static Thread _mainThread;

        public static bool IsMainThread => Thread.CurrentThread == _mainThread;

        /// <summary>
        /// The activity on top of the back stack.
        /// </summary>
        public static Activity Current
        {
            get
            {
                lock (BackStack)
                {
                    return BackStack.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// The activity class marked MainLauncher among the loaded assemblies.
        /// </summary>
        public static Type MainLauncher => FindActivity(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>
        /// Makes the calling thread the main thread and runs its queue until cancelled.
        /// </summary>
        public static void Run(CancellationToken cancellationToken)
        {
            _mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            try
            {
                foreach (var action in Queue.GetConsumingEnumerable(cancellationToken))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Queues the action on the main thread, which starts on a thread of its own when no one runs it.
        /// </summary>
        public static void Post(Action action)
        {
            lock (Queue)
            {
                if (_mainThread == null)
                {
                    _mainThread = new Thread(() => Run(CancellationToken.None)) { IsBackground = true, Name = "main" };
                    _mainThread.Start();
                }
            }
            Queue.Add(action);
        }

        /// <summary>
        /// Runs the function on the main thread and waits for its result.
        /// </summary>
        public static T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            var result = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Creates the activity and takes it through OnCreate, OnStart and OnResume, as launching the app does.
        /// </summary>
        public static Activity Launch(Type activityType, Intent intent = null) =>
            Invoke(() => Create(activityType, intent ?? new Intent(Intent.ActionView), null, -1));

        /// <summary>
        /// Hands the intent to the activity it names, the launcher activity for MAIN, or the one whose filter
        /// takes its scheme: a running single-top or single-instance one gets OnNewIntent, otherwise a new one
        /// starts. False when no activity takes it.
        /// </summary>
        public static bool Deliver(Intent intent) => Invoke(() => Start(intent, null, -1));

        /// <summary>
        /// The user leaves the app: the top activity is paused and stopped.
        /// </summary>
        public static void MoveToBack() => Invoke(() => { Current?.PerformHide(true); return 0; });

        /// <summary>
        /// The user comes back to the app: the top activity is restarted and resumed.
        /// </summary>
        public static void MoveToFront() => Invoke(() => { Current?.PerformShow(); return 0; });

        internal static bool Start(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.Component ?? (intent.Action == Intent.ActionMain
                ? MainLauncher
                : FindActivity(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.DataScheme == intent.Data?.Scheme)));
            if (type == null)
            {
                Console.WriteLine("No activity found to handle " + intent);
                return false;
            }
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            Activity running;
            lock (BackStack)
            {
                running = BackStack.LastOrDefault(a => a.GetType() == type);
            }
            if (running == null || mode == LaunchMode.Multiple || (mode == LaunchMode.SingleTop && running != Current))
            {
                Create(type, intent, caller, requestCode);
                return true;
            }
            var top = Current;
            if (top != running)
            {
                top.PerformHide(true);
                lock (BackStack)
                {
                    BackStack.Remove(running);
                    BackStack.Add(running);
                }
            }
            running.PerformHide(false);
            running.PerformNewIntent(intent);
            running.PerformShow();
            return true;
        }

        internal static void Remove(Activity activity)
        {
            bool wasTop;
            lock (BackStack)
            {
                wasTop = BackStack.LastOrDefault() == activity;
                BackStack.Remove(activity);
            }
            activity.PerformHide(false);
            if (activity.Caller != null && activity.RequestCode >= 0)
            {
                activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            }
            if (wasTop)
            {
                Current?.PerformShow();
            }
            activity.PerformHide(true);
            activity.PerformDestroy();
        }

        static Activity Create(Type type, Intent intent, Activity caller, int requestCode)
        {
            var previous = Current;
            previous?.PerformHide(false);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            lock (BackStack)
            {
                BackStack.Add(activity);
            }
            activity.PerformCreate(null);
            activity.PerformShow();
            previous?.PerformHide(true);
            return activity;
        }

        internal static Type FindActivity(Func<Type, bool> predicate) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(TypesOf)
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && predicate(t));

        static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => ActivityHost.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
        }
    }
}
