// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): DependencyService (with [assembly: Dependency] and
// the Internals.DependencyResolver hook), MessagingCenter, Command, and Device (platform, main-thread dispatch, timers,
// named font sizes), plus the renderer export attribute a platform reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

// The platform part reads the renderer exports, as Xamarin.Forms' own platforms do.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.Forms.Platform.Android")]

namespace Xamarin.Forms
{
    public enum DependencyFetchTarget
    {
        GlobalInstance,
        NewInstance
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        internal Type Implementor { get; }
    }

    public abstract class HandlerAttribute : Attribute
    {
        protected HandlerAttribute(Type handler, Type target)
        {
            HandlerType = handler;
            TargetType = target;
        }

        internal Type HandlerType { get; }

        internal Type TargetType { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class DependencyService
    {
        private static readonly object gate = new object();
        private static readonly List<Type> implementations = new List<Type>();
        private static readonly Dictionary<Type, Type> registrations = new Dictionary<Type, Type>();
        private static readonly Dictionary<Type, object> globalInstances = new Dictionary<Type, object>();
        private static readonly HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();

        // The resolver set through DependencyResolver.ResolveUsing first, then what Get finds.
        public static T Resolve<T>(DependencyFetchTarget fallbackFetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            return DependencyResolver.Resolve(typeof(T)) as T ?? Get<T>(fallbackFetchTarget);
        }

        // An implementation registered or declared with [assembly: Dependency]; null when there is none.
        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            var targetType = typeof(T);
            Type implementation;
            lock (gate)
            {
                ScanAssemblies();
                if (!registrations.TryGetValue(targetType, out implementation))
                    implementation = implementations.FirstOrDefault(candidate => targetType.IsAssignableFrom(candidate));
                if (implementation == null)
                    return null;
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && globalInstances.TryGetValue(targetType, out var existing))
                    return (T)existing;
            }
            var instance = (T)(DependencyResolver.Resolve(implementation) ?? Activator.CreateInstance(implementation));
            if (fetchTarget == DependencyFetchTarget.NewInstance)
                return instance;
            lock (gate)
            {
                if (globalInstances.TryGetValue(targetType, out var raced))
                    return (T)raced;
                globalInstances[targetType] = instance;
                return instance;
            }
        }

        public static void Register<T>() where T : class
        {
            lock (gate)
            {
                if (!implementations.Contains(typeof(T)))
                    implementations.Add(typeof(T));
            }
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (gate)
            {
                registrations[typeof(T)] = typeof(TImpl);
                globalInstances.Remove(typeof(T));
            }
        }

        private static void ScanAssemblies()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !scannedAssemblies.Add(assembly))
                    continue;
                try
                {
                    foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                    {
                        if (attribute.Implementor != null && !implementations.Contains(attribute.Implementor))
                            implementations.Add(attribute.Implementor);
                    }
                }
                catch (Exception exception) when (exception is TypeLoadException || exception is System.IO.FileNotFoundException || exception is System.IO.FileLoadException)
                {
                }
            }
        }
    }

    public static class MessagingCenter
    {
        /// <summary>
        /// Each subscription holds its subscriber and callback by strong reference, so a subscriber
        /// stays reachable until it unsubscribes. Xamarin.Forms' MessagingCenter holds subscribers
        /// only through weak references.
        /// </summary>
        private static readonly List<Subscription> subscriptions = new List<Subscription>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            Deliver(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null)
            where TSender : class
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            Add(new Subscription(subscriber, message, typeof(TSender), typeof(TArgs), source,
                (sender, args) => callback((TSender)sender, (TArgs)args)));
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null)
            where TSender : class
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            Add(new Subscription(subscriber, message, typeof(TSender), null, source, (sender, args) => callback((TSender)sender)));
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), null);
        }

        private static void Add(Subscription subscription)
        {
            lock (subscriptions)
                subscriptions.Add(subscription);
        }

        private static void Remove(object subscriber, string message, Type senderType, Type argumentType)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(subscription => subscription.Matches(message, senderType, argumentType) && subscription.Subscriber == subscriber);
        }

        private static void Deliver(string message, Type senderType, Type argumentType, object sender, object args)
        {
            List<Subscription> targets;
            lock (subscriptions)
                targets = subscriptions.Where(subscription => subscription.Matches(message, senderType, argumentType)).ToList();
            foreach (var subscription in targets)
            {
                bool stillSubscribed;
                lock (subscriptions)
                    stillSubscribed = subscriptions.Contains(subscription);
                if (stillSubscribed && (subscription.Source == null || subscription.Source == sender))
                    subscription.Callback(sender, args);
            }
        }

        private sealed class Subscription
        {
            private readonly string message;
            private readonly Type senderType;
            private readonly Type argumentType;

            public Subscription(object subscriber, string message, Type senderType, Type argumentType, object source, Action<object, object> callback)
            {
                Subscriber = subscriber;
                this.message = message;
                this.senderType = senderType;
                this.argumentType = argumentType;
                Source = source;
                Callback = callback;
            }

            public object Subscriber { get; }

            public object Source { get; }

            public Action<object, object> Callback { get; }

            public bool Matches(string message, Type senderType, Type argumentType) =>
                this.message == message && this.senderType == senderType && this.argumentType == argumentType;
        }
    }

    public class Command : ICommand
    {
        private readonly Action<object> execute;

        public Command(Action<object> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(execute == null ? null : new Action<object>(parameter => execute()))
        {
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Always true in this stub, because no constructor takes a canExecute function.
        /// Xamarin.Forms' Command also accepts that function and calls it here, so ChangeCanExecute
        /// only makes a difference there.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(parameter);

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string WPF = "WPF";

        private static readonly HashSet<Timer> timers = new HashSet<Timer>();

        // Set by the platform that runs the app.
        public static string RuntimePlatform { get; set; } = Android;

        // The main (UI) thread's dispatcher, installed by the platform or launcher. Without one, work for the main thread
        // runs at once on the calling thread.
        public static SynchronizationContext MainThreadContext { get; set; }

        /// <summary>
        /// Derived here by comparing SynchronizationContext.Current with the installed context.
        /// Xamarin.Forms asks the platform services that Forms.Init registers.
        /// </summary>
        public static bool IsInvokeRequired => MainThreadContext != null && SynchronizationContext.Current != MainThreadContext;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var context = MainThreadContext;
            // With no context the action runs inline in this stub. Xamarin.Forms instead throws
            // InvalidOperationException when Forms.Init has not set up its platform services.
            if (context == null)
                action();
            else
                context.Post(state => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            return InvokeCore<object>(() =>
            {
                action();
                return null;
            });
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => InvokeCore(func);

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeCore(funcTask).Unwrap();

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => InvokeCore(funcTask).Unwrap();

        // Runs at once when already on the main thread (or when there is no main-thread dispatcher), else posts.
        private static Task<T> InvokeCore<T>(Func<T> func)
        {
            if (!IsInvokeRequired)
            {
                try
                {
                    return Task.FromResult(func());
                }
                catch (Exception exception)
                {
                    return Task.FromException<T>(exception);
                }
            }
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(() =>
            {
                try
                {
                    completion.SetResult(func());
                }
                catch (Exception exception)
                {
                    completion.SetException(exception);
                }
            });
            return completion.Task;
        }

        // Calls back on the main thread after each interval for as long as the callback returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            Timer timer = null;
            timer = new Timer(state => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (timers)
                    timers.Remove(timer);
                timer.Dispose();
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public static double GetNamedSize(NamedSize size, Element targetElement)
        {
            return GetNamedSize(size, targetElement?.GetType() ?? typeof(Label), false);
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            return GetNamedSize(size, targetElementType, false);
        }

        // The sizes of an Android phone, in device-independent units.
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Returns fixed values, whatever targetElementType and useOldSizes are. Xamarin.Forms
            // asks the running platform's services for the size.
            switch (size)
            {
                case NamedSize.Default:
                    return 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }
    }
}
