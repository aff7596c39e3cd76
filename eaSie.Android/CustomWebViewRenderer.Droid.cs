using System;
using System.Globalization;
using System.IO;
using Android.Content;
using eaSie.Droid;
using eaSie.Views.CustomElements;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

// Disable highly sensitive platform barriers ("Warning for overriding methods that reference platform code SI0021")
#pragma warning disable SI0021

[assembly: ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace eaSie.Droid
{
    /// <summary>
    /// This class provides a custom web view renderer for android
    /// The pdf js file won't display correctly with out of the box web view renderer,
    /// because pdfjs uses javascript blobs to display the documents, which are not
    /// rendered by default web view renderer
    /// </summary>
    public class CustomWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// This is the constructor of the CustomWebViewRenderer class
        /// </summary>
        /// <param name="context">The context</param>
        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Configures the native view only when a new element is attached, not when the renderer is
        /// detached.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e?.NewElement != null)
            {
                var customWebView = Element as CustomWebView;
                // This lets the pdf.js viewer, loaded from a file URL, read the local document it
                // is given.
                Control.Settings.AllowUniversalAccessFromFileURLs = true;
                // Uri is treated as a local file path. If that file does not exist, nothing is
                // loaded.
                var asset = new FileInfo(customWebView.Uri);
                if (asset.Exists)
                {
                    // The document path is handed to the bundled pdf.js viewer as its file query
                    // parameter.
                    Control.LoadUrl($"file:///android_asset/pdfjs/web/viewer.html?file={string.Format(CultureInfo.InvariantCulture, "{0}", customWebView.Uri)}");
                }
            }
        }
    }
}
