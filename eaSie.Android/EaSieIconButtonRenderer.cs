/*
 * Renders the custom icon button as a Material ShapeableImageView inflated from a layout chosen by
 * the element's Source, and sets the view's background drawable from the element's color name. A
 * fresh native view is inflated on first attachment and on each Source change. Each new view gets
 * a touch listener that forwards presses to the element, and then receives its background.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Hardware.Lights;
using Android.Views;
using Android.Views.InputMethods;
using Google.Android.Material.ImageView;
using Xamarin.Forms.Platform.Android;
using eaSie.Models;
using eaSie.Views.CustomElements;

[assembly: Xamarin.Forms.ExportRenderer(typeof(EaSieIconButton), typeof(eaSie.Droid.EaSieIconButtonRenderer))]
namespace eaSie.Droid
{
    public class EaSieIconButtonRenderer : ViewRenderer<EaSieIconButton, ShapeableImageView>
    {
        private readonly Context _context;
        /// <summary>
        /// Set once disposal starts; UpdateBitmap checks it so a late property change does not
        /// touch a released control.
        /// </summary>
        private bool _isDisposed;
        public EaSieIconButtonRenderer(Context ctx) : base(ctx)
        {
            this._context = ctx;
            this.AutoPackage = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Guards against a second disposal, which would detach the listener and call the base
            // disposal again.
            if (this._isDisposed)
            {
                return;
            }
            this._isDisposed = true;
            this.Control?.SetOnTouchListener(null);
            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<EaSieIconButton> e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            base.OnElementChanged(e);
            // Only the first attachment, with no previous element, builds the native view; later
            // element swaps keep the existing control.
            if (e.OldElement == null)
            {
                ChangeBitmap(this.Element.Source);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            base.OnElementPropertyChanged(sender, e);
            // Both color properties lead to the same refresh, because the drawable is picked by
            // the color name alone.
            if (e.PropertyName == EaSieIconButton.BackgroundColorProperty.PropertyName || e.PropertyName == EaSieIconButton.BackgroundColorNameProperty.PropertyName)
            {
                this.UpdateBitmap();
            }
            else if (e.PropertyName == EaSieIconButton.SourceProperty.PropertyName)
            {
                this.ChangeBitmap(this.Element.Source);
            }
        }

        private void UpdateBitmap()
        {
            if (this._isDisposed)
            {
                return;
            }
            // With no color name, the current background is left unchanged.
            if (string.IsNullOrWhiteSpace(this.Element.BackgroundColorName))
            {
                return;
            }
            // Every name other than the disabled one, including unknown names, ends with
            // DefaultButton; e.g. the disabled-button name selects DisabledButton, while the
            // app-default name keeps DefaultButton.
            int btnStyle = Resource.Drawable.DefaultButton;
            string colorName = this.Element.BackgroundColorName;
            if (colorName == LayoutConst.BackgroundColorNameDisabledBtn)
            {
                btnStyle = Resource.Drawable.DisabledButton;
            }
            else if (colorName == LayoutConst.BackgroundColorNameAppDefault || colorName == LayoutConst.BackgroundColorNameBtnDefault)
            {
                btnStyle = Resource.Drawable.DefaultButton;
            }
            this.Control.SetBackgroundResource(btnStyle);
            this.Control.Invalidate();
        }

        private void ChangeBitmap(string src)
        {

            var inflater = Android.Views.LayoutInflater.From(this._context);

            // Sources that match none of the three images, including null, fall back to the
            // free-form button layout.
            int layout = Resource.Layout.FreeFormButtonDefault;
            if (src == LayoutConst.SendButtonImage)
            {
                layout = Resource.Layout.SendButton;
            }
            else if (src == LayoutConst.QrButtonImage)
            {
                layout = Resource.Layout.QrCodeButton;
            }
            else if (src == LayoutConst.MicButtonImage)
            {
                layout = Resource.Layout.MicrophoneButton;
            }

            // Inflated without a parent so that SetNativeControl can adopt the view as the
            // renderer's control, replacing any earlier one.
            var view = (ShapeableImageView)inflater.Inflate(layout, null, false);
            view.SetOnTouchListener(new OnDrawableTouchListener(this.Element));
            this.SetNativeControl(view);
            this.UpdateBitmap();
        }
    }

    /// <summary>
    /// Passes Android touch events on to the Forms element; it derives from Java.Lang.Object so
    /// Android can hold it as a listener.
    /// </summary>
    public class OnDrawableTouchListener : Java.Lang.Object, global::Android.Views.View.IOnTouchListener
    {
        public EaSieIconButton EaSieIconBtn { get; }
        public OnDrawableTouchListener(EaSieIconButton eaSieIconBtn)
        {
            this.EaSieIconBtn = eaSieIconBtn;
        }
        public bool OnTouch(global::Android.Views.View v, MotionEvent e)
        {           
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            
            // Returning true on Down claims the gesture, so OnPressed fires once per touch; every
            // other action returns false.
            if (e.Action == (MotionEventActions.Down))
            {
                this.EaSieIconBtn.OnPressed(EventArgs.Empty);
                return true;
            }
            return false;
        }
    }

}
