namespace Miretra.Android.Adapters.Helpers
{
    public static class WrapExtension
    {
        /// <summary>
        /// Wraps a .NET object as a Java object, e.g. to keep it in a view's Tag.
        /// </summary>
        public static Java.Lang.Object Wrap<T>(this T obj)
        {
            return new JavaObjectWrapper<T>(obj);
        }
    }

    /// <summary>
    /// Holds the .NET value inside a Java peer so that Java APIs can carry it. Read it back through
    /// Obj.
    /// </summary>
    public class JavaObjectWrapper<T> : Java.Lang.Object
    {
        public JavaObjectWrapper(T obj)
        {
            Obj = obj;
        }

        public T Obj { get; }

        public override string ToString()
        {
            // Returns null when Obj is null.
            return Obj?.ToString();
        }
    }
}
