// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): Xamarin.Forms.Internals - name scopes for x:Name
// and x:Reference, the dynamic resource marker a Setter can hold, the dependency resolver hook, and the alert requests
// a page hands to the device.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);

        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null)
                bindable.SetValue(NameScopeProperty, value);
        }

        object INameScope.FindByName(string name) => names.TryGetValue(name, out var element) ? element : null;

        void INameScope.RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope", nameof(name));
            names[name] = scopedElement;
        }
    }

    // A Setter value that stands for the resource of that key, followed as it changes.
    public class DynamicResource
    {
        public DynamicResource(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    public static class DependencyResolver
    {
        private static Func<Type, object[], object> resolver;

        public static void ResolveUsing(Func<Type, object[], object> resolver)
        {
            DependencyResolver.resolver = resolver;
        }

        public static object Resolve(Type type, params object[] args)
        {
            return resolver?.Invoke(type, args);
        }
    }

    // An alert a page asked for (Page.DisplayAlert); the device shows it and answers through SetResult.
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
        }

        public string Title { get; }

        public string Message { get; }

        public string Accept { get; }

        public string Cancel { get; }

        public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>();

        // The alert closes, then the code awaiting it goes on.
        public void SetResult(bool result)
        {
            Page.RemovePendingRequest(this);
            Result.TrySetResult(result);
        }
    }

    // An action sheet a page asked for (Page.DisplayActionSheet); the device answers with the chosen button's text.
    public class ActionSheetArguments
    {
        public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
        {
            Title = title;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = buttons == null ? new List<string>() : new List<string>(buttons);
        }

        public string Title { get; }

        public string Cancel { get; }

        public string Destruction { get; }

        public IEnumerable<string> Buttons { get; }

        public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();

        public void SetResult(string result)
        {
            Page.RemovePendingRequest(this);
            Result.TrySetResult(result);
        }
    }
}
