// Stand-in for Android.Views, Android.Views.InputMethods, Android.Widget, Android.Graphics, Android.Webkit and
// Android.Hardware.Lights of Mono.Android: views that keep their state (nothing is drawn), layouts inflated from the
// app's layout files, touch events, the soft keyboard, text measured with a plain font model.
namespace Android.Views
{
    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.OS;
    using Android.StandIn;

    public class View : Java.Lang.Object
    {
        private IOnTouchListener touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; }

        public int Id { get; set; }

        /// <summary>The drawable the view shows behind its content.</summary>
        public int BackgroundResource { get; private set; }

        /// <summary>
        /// Each view makes its own token here, attached or not; Android gives the token of the
        /// view's window, shared by its views, and null while the view is detached.
        /// </summary>
        public IBinder WindowToken { get; } = new Binder();

        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;

        public void SetBackgroundResource(int resid) => BackgroundResource = resid;

        /// <summary>
        /// Does nothing here; Android schedules the view to be redrawn.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>What the screen does when the user touches the view.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => touchListener != null && touchListener.OnTouch(this, e);
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        /// <summary>
        /// Adds the child again if it is already present and keeps no parent link; Android throws
        /// when the child already has a parent.
        /// </summary>
        public virtual void AddView(View child) => children.Add(child);

        public virtual void RemoveView(View child) => children.Remove(child);
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            X = x;
            Y = y;
        }

        public MotionEventActions Action { get; }

        public float X { get; }

        public float Y { get; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;

        private LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Phone.InflateLayout(context, resource);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }

            return view;
        }
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Android.Views.InputMethods
{
    using System;
    using Android.OS;
    using Android.StandIn;

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        /// <summary>Hides the soft keyboard; true when it was shown.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var shown = Phone.KeyboardShown;
            Phone.KeyboardShown = false;
            return shown;
        }
    }
}

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public float TextSize { get; set; } = 14;

        /// <summary>The advance width of the text at TextSize, after the proportions of a plain sans-serif font.</summary>
        public float MeasureText(string text)
        {
            // Null text measures 0 here, where Android throws; for example "Hi" at size 14 gives
            // 14 × 0.65 + 14 × 0.25 = 12.6.
            float width = 0;
            foreach (var c in text ?? string.Empty)
            {
                width += TextSize * Advance(c);
            }

            return width;
        }

        private static float Advance(char c)
        {
            if ("iljI.,;:'!|".IndexOf(c) >= 0)
            {
                return 0.25f;
            }

            if (c == ' ' || "ftr()[]-".IndexOf(c) >= 0)
            {
                return 0.32f;
            }

            if ("mwMW@".IndexOf(c) >= 0)
            {
                return 0.85f;
            }

            return char.IsUpper(c) ? 0.65f : 0.55f;
        }
    }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Graphics;
    using Android.StandIn;
    using Android.Util;
    using Android.Views;

    public class ImageView : View
    {
        public ImageView(Context context)
            : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public string Text { get; private set; }

        public Paint Paint { get; } = new Paint();

        public float TextSize => Paint.TextSize;

        public void SetText(string text, BufferType type) => Text = text;

        /// <summary>
        /// Sp is scaled by Density alone here, so the user's font scale is ignored; Android scales
        /// sp by scaledDensity, which includes it.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) =>
            Paint.TextSize = unit == ComplexUnitType.Px ? size : size * Phone.Display.Density;
    }
}

namespace Android.Webkit
{
    using Android.Content;
    using Android.StandIn;
    using Android.Views;

    public class WebSettings : Java.Lang.Object
    {
        public bool AllowUniversalAccessFromFileURLs { get; set; }

        public bool JavaScriptEnabled { get; set; }
    }

    public class WebView : ViewGroup
    {
        public WebView(Context context)
            : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The address of what the view shows.</summary>
        public string Url { get; private set; }

        public void LoadUrl(string url)
        {
            Url = url;
            Phone.Print("web view loads " + url);
        }
    }
}

namespace Android.Hardware.Lights
{
    /// <summary>The phone's lights (notification LED): it has none to control.</summary>
    public class LightsManager : Java.Lang.Object
    {
    }
}
