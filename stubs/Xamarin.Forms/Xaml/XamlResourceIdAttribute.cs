// Stand-in for Xamarin.Forms.Xaml.XamlResourceIdAttribute of the NuGet package Xamarin.Forms: the build step
// (stubs/Xamarin.Forms.Build) puts one on the assembly for each .xaml with x:Class, mapping the embedded resource
// (named RootNamespace + relative path with dots, e.g. "eaSie.src.Views.LoginPage.xaml") to the class.
using System;

namespace Xamarin.Forms.Xaml
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type)
        {
            ResourceId = resourceId;
            Path = path;
            Type = type;
        }

        public string ResourceId { get; set; }

        public string Path { get; set; }

        public Type Type { get; set; }
    }
}
