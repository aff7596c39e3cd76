// Stand-in for Android.Runtime of Mono.Android: the JNI handle ownership the Application constructor takes, the
// Register and Preserve attributes, and ResourceIdManager, which the app's Resource.Designer.cs calls.
namespace Android.Runtime
{
    using System;

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }

        public bool Conditional { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>The ids of an app's resources are fixed at build time on this phone: nothing to renumber.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
