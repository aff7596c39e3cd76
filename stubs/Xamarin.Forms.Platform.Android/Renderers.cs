// Stand-in for the renderers of Xamarin.Forms.Platform.Android: ViewRenderer (an element and the native view it is
// drawn with; the element's property changes are handed to it), WebViewRenderer, and Platform, which makes a renderer
// for each shown element whose type has one exported ([assembly: ExportRenderer]), with the activity as Context.
namespace Xamarin.Forms.Platform.Android
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Context = global::Android.Content.Context;
    using MotionEvent = global::Android.Views.MotionEvent;
    using NativeView = global::Android.Views.View;
    using NativeViewGroup = global::Android.Views.ViewGroup;

    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }

        NativeView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs
        where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class ViewRenderer<TView, TNativeView> : NativeViewGroup, IVisualElementRenderer
        where TView : View
        where TNativeView : NativeView
    {
        public ViewRenderer(Context context)
            : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        NativeView IVisualElementRenderer.View => this;

        /// <summary>Whether the renderer sets the native control's general properties itself (nothing is drawn here).</summary>
        protected bool AutoPackage { get; set; } = true;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }

            Element = (TView)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        /// <summary>A touch on the renderer reaches its native control, as a view group passes it to its child.</summary>
        public override bool DispatchTouchEvent(MotionEvent e) => Control != null ? Control.DispatchTouchEvent(e) : base.DispatchTouchEvent(e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
            {
                RemoveView(Control);
            }

            Control = control;
            AddView(control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                Platform.Forget(Element);
                Element = null;
            }

            base.Dispose(disposing);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (e?.NewElement != null && Control == null)
            {
                // Only an empty native WebView is attached here; the element's Source is never
                // loaded and no web clients are set, whereas the Xamarin.Forms renderer loads the
                // source and wires navigation events.
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            }

            base.OnElementChanged(e);
        }
    }

    public static class Platform
    {
        private static readonly Dictionary<Type, Type> RendererTypes = new Dictionary<Type, Type>();
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The renderer an element is drawn with; null when its type has none.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            element != null && Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            for (var type = element.GetType(); type != null; type = type.BaseType)
            {
                if (RendererTypes.TryGetValue(type, out var rendererType))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, context);
                    renderer.SetElement(element);
                    return renderer;
                }
            }

            // An element type with no exported renderer gives null here, whereas Xamarin.Forms
            // falls back to a default renderer.
            return null;
        }

        internal static void RegisterRenderers(IEnumerable<Assembly> assemblies)
        {
            foreach (var export in assemblies.SelectMany(assembly => assembly.GetCustomAttributes<ExportRendererAttribute>()))
            {
                RendererTypes[export.HandlerType] = export.TargetType;
            }
        }

        /// <summary>The activity shows the application's pages: each element shown gets its renderer.</summary>
        internal static void Attach(Context context, Application application)
        {
            application.PageAppearing += (sender, page) => Render(context, page);
            Render(context, application.MainPage);
        }

        internal static void Forget(VisualElement element) => Renderers.Remove(element);

        private static void Render(Context context, Element root)
        {
            if (root == null || RendererTypes.Count == 0)
            {
                return;
            }

            foreach (var element in Descendants(root).OfType<VisualElement>())
            {
                if (!Renderers.TryGetValue(element, out _))
                {
                    var renderer = CreateRendererWithContext(element, context);
                    if (renderer != null)
                    {
                        Renderers.AddOrUpdate(element, renderer);
                    }
                }
            }
        }

        private static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            foreach (var child in root.LogicalChildren)
            {
                foreach (var element in Descendants(child))
                {
                    yield return element;
                }
            }
        }
    }
}
