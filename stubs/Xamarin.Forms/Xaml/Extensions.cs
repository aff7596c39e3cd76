// Stand-in for Xamarin.Forms.Xaml.Extensions of the NuGet package Xamarin.Forms: what a generated InitializeComponent()
// calls to apply the class's XAML (an embedded resource found through [assembly: XamlResourceId]) onto the instance.
using System;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }
}
