/*
 * Describes an icon button as bindable state on a bare View: tint, a background color and a
 * separate color name, a template-drawing flag and an image source string, plus a Pressed event.
 * The class holds only this state and the event; Pressed fires only when OnPressed is called.
 */
using Xamarin.Forms;
using System;

namespace eaSie.Views.CustomElements
{
    public class EaSieIconButton : View
    {

        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create("TintColor", typeof(Color), typeof(EaSieIconButton), default(Color), BindingMode.TwoWay);


        public EaSieIconButton()
        {
            // Overrides the default(Color) declared on the property, so a new button starts with a
            // white tint unless XAML or a binding sets another.
            TintColor = Color.White;
        }

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set
            {
                SetValue(TintColorProperty, value);
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                // This explicit notification fires even when the assigned value equals the current
                // one, where SetValue alone stays silent; it applies only to assignments through
                // this setter, since bindings call SetValue directly.
                OnPropertyChanged(nameof(TintColor));
#pragma warning restore VSTHRD103
            }
        }

        /// <summary>
        /// The name and BackgroundColor are stored separately; nothing in this class turns the name
        /// into a color or keeps the two in step.
        /// </summary>
        public static readonly BindableProperty BackgroundColorNameProperty =
            BindableProperty.Create("BackgroundColorName", typeof(string), typeof(EaSieIconButton), null, BindingMode.TwoWay);

        public string BackgroundColorName
        {
            get => (string)GetValue(BackgroundColorNameProperty);
            set
            {
                SetValue(BackgroundColorNameProperty, value);
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(BackgroundColorName));
#pragma warning restore VSTHRD103
            }
        }

        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create("BackgroundColor", typeof(Color), typeof(EaSieIconButton), default(Color), BindingMode.TwoWay);

        /// <summary>
        /// This property and its BindableProperty hide the ones VisualElement already defines under
        /// the same name, so code typed as View or VisualElement reaches the inherited ones, not
        /// these.
        /// </summary>
        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set
            {
                SetValue(BackgroundColorProperty, value);
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(BackgroundColor));
#pragma warning restore VSTHRD103
            }
        }

        /// <summary>
        /// Starts as true, unlike the other properties here, whose declared defaults are null or
        /// default(Color).
        /// </summary>
        public static readonly BindableProperty DrawAsTemplateProperty =
            BindableProperty.Create("DrawAsTemplate", typeof(bool), typeof(EaSieIconButton), true, BindingMode.TwoWay);

        public bool DrawAsTemplate
        {
            get => (bool)GetValue(DrawAsTemplateProperty);
            set
            {
                SetValue(DrawAsTemplateProperty, value);
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(DrawAsTemplate));
#pragma warning restore VSTHRD103
            }
        }

        /// <summary>
        /// Held as a plain string rather than an ImageSource.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
             BindableProperty.Create("Source", typeof(string), typeof(EaSieIconButton), null, BindingMode.TwoWay);

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set
            {
                SetValue(SourceProperty, value);
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(Source));
#pragma warning restore VSTHRD103
            }
        }

        public event EventHandler<EventArgs> Pressed;

        public virtual void OnPressed(EventArgs e)
        {
            // With no subscribers the null-conditional call does nothing; an override must call
            // the base method to keep the event firing.
            Pressed?.Invoke(this, e);
        }
    }
}
