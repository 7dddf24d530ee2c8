// Stand-in for Mono.Android's Java bindings (Java.Lang, Java.IO, Android.Runtime): plain .NET
// objects, since no Java runtime is here.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer
    }

    /// <summary>
    /// Names the app's generated Resource class, as Xamarin's build does.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Java.Lang
{
    using Android.Runtime;

    public class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }

    public class ClassLoader : Object
    {
    }

    public static class Integer
    {
        public static string ToHexString(int value) => value.ToString("x");
    }

    public static class JavaSystem
    {
        public static string GetProperty(string name)
        {
            // Only http.agent has a value in this stub, and it is fixed; any other name gives
            // null, where Java answers standard properties such as os.name.
            return name == "http.agent" ? "Dalvik/2.1.0 (Linux; U; Android stand-in)" : null;
        }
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
    }
}
