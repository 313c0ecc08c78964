// Stand-in for the Java.Lang and Java.IO types of .NET for Android that MauiLib calls: this machine has
// no Android workload.
namespace Java.Lang
{
    public class Object { }

    public class Boolean(bool value) : Object
    {
        public bool BooleanValue() => value;
    }

    public interface IRunnable
    {
        void Run();
    }
}

namespace Java.IO
{
    public class FileNotFoundException(string message) : System.Exception(message) { }
}
