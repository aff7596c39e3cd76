// Stand-in for the Java.* part of Mono.Android: Java.Lang.Object (the base of bound and implemented Java types),
// Java.Util.Locale and Java.IO.File, with the members eaSie calls.
namespace Java.Lang
{
    using System;

    public class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Util
{
    using System.Globalization;

    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            Language = (language ?? string.Empty).ToLowerInvariant();
            Country = (country ?? string.Empty).ToUpperInvariant();
        }

        /// <summary>The phone's locale: the culture this machine runs in.</summary>
        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                var parts = culture.Name.Split('-');
                return new Locale(culture.TwoLetterISOLanguageName, parts.Length > 1 ? parts[parts.Length - 1] : string.Empty);
            }
        }

        public string Language { get; }

        public string Country { get; }

        /// <summary>
        /// An empty language gives an empty tag here, where Java's toLanguageTag gives und.
        /// </summary>
        public string ToLanguageTag() => string.IsNullOrEmpty(Country) ? Language : Language + "-" + Country;

        public override string ToString() => string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;

        public override bool Equals(object obj) => obj is Locale other && other.Language == Language && other.Country == Country;

        public override int GetHashCode() => ToString().GetHashCode();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        /// <summary>
        /// Path is the full path here; Java's getPath keeps the path as it was given, which may be
        /// relative.
        /// </summary>
        public string Path => AbsolutePath;

        public string Name => System.IO.Path.GetFileName(AbsolutePath);

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);

        public override string ToString() => AbsolutePath;
    }
}
