// Stand-in for Xamarin.Android's JNI runtime (Android.Runtime, Java.Interop) and the Java classes the apps use
// (Java.Lang, Java.IO, Java.Net, Java.Util, Org.Json). There is no Java VM here: objects live in .NET only,
// every JNI call does nothing and returns zero, a null handle or false, but a call of a Java method that a
// stand-in implements (registered by class, name and signature), which it answers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Android.Runtime
{
    /// <summary>
    /// Class handles and method IDs are not JVM references but 1 plus a position in one
    /// process-wide name list, so FindClass and GetMethodID give the same nonzero id for the same
    /// name every time, for any name at all; among the calls, only the two argument-less boolean
    /// calls look up the registered answers.
    /// </summary>
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public struct JValue
    {
        private readonly IntPtr _value;

        public JValue(IJavaObject value)
        {
            _value = value?.Handle ?? IntPtr.Zero;
        }

        public JValue(int value)
        {
            _value = new IntPtr(value);
        }
    }

    public static class JNINativeWrapper
    {
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static unsafe class JNIEnv
    {
        // class handles and method IDs: 1 + the index of "class" or "class.name(signature)" in Names
        private static readonly List<string> Names = new List<string>();
        private static readonly ConcurrentDictionary<string, Func<IntPtr, bool>> BooleanMethods = new ConcurrentDictionary<string, Func<IntPtr, bool>>();

        // A stand-in's own answer to a Java method of no arguments that returns a boolean.
        internal static void ImplementJavaMethod(string classname, string name, string signature, Func<IntPtr, bool> method) =>
            BooleanMethods[classname + "." + name + signature] = method;

        private static IntPtr Id(string name)
        {
            lock (Names)
            {
                if (!Names.Contains(name))
                    Names.Add(name);
                return new IntPtr(Names.IndexOf(name) + 1);
            }
        }

        private static string Name(IntPtr id)
        {
            lock (Names)
                return id == IntPtr.Zero ? null : Names[(int)id - 1];
        }

        private static bool CallBoolean(IntPtr jobject, IntPtr jmethod) =>
            BooleanMethods.TryGetValue(Name(jmethod) ?? string.Empty, out var method) && method(jobject);

        public static IntPtr FindClass(string classname) => Id(classname);
        public static IntPtr FindClass(string classname, ref IntPtr cachedJniClassHandle) =>
            cachedJniClassHandle != IntPtr.Zero ? cachedJniClassHandle : cachedJniClassHandle = FindClass(classname);
        /// <summary>
        /// Gives a null handle here, whereas JNI returns the class of the object.
        /// </summary>
        public static IntPtr GetObjectClass(IntPtr jobject) => IntPtr.Zero;
        public static IntPtr NewGlobalRef(IntPtr jobject) => IntPtr.Zero;
        public static void DeleteLocalRef(IntPtr jobject) { }
        public static void DeleteGlobalRef(IntPtr jobject) { }
        /// <summary>
        /// Always false here, whereas JNI reports whether the object is an instance of the class.
        /// </summary>
        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz) => false;
        public static string GetClassNameFromInstance(IntPtr jobject) => string.Empty;
        /// <summary>
        /// Always returns an id here, even for a method that the class does not have;
        /// Xamarin.Android's JNIEnv.GetMethodID throws Java.Lang.NoSuchMethodError in that case.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => Id(Name(kls) + "." + name + signature);
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod) { }
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) { }
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod) => CallBoolean(jobject, jmethod);
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => false;
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallBoolean(jobject, jmethod);
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => false;
        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) { }
        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, JValue* constructorParameters) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, JValue* constructorParameters) => IntPtr.Zero;
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature) { }
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, JValue* constructorParameters) { }
        public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId) { }
        public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, JValue* constructorParameters) { }
    }
}

namespace Java.Interop
{
    public static class TypeManager
    {
        private static readonly List<KeyValuePair<string, Converter<string, Type>>> Packages = new List<KeyValuePair<string, Converter<string, Type>>>();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (Packages)
                for (var i = 0; i < packages.Length; i++)
                    Packages.Add(new KeyValuePair<string, Converter<string, Type>>(packages[i], lookups[i]));
        }

        // mappings are "java/Name:Managed.Name" lines
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            var entry = mappings.FirstOrDefault(m => m.StartsWith(javaType + ":", StringComparison.Ordinal));
            return entry?.Substring(javaType.Length + 1);
        }
    }
}

namespace Java.Lang
{
    using Android.Runtime;

    public interface ICharSequence : IJavaObject
    {
    }

    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public class Object : IJavaObject
    {
        private IntPtr _handle;

        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            _handle = handle;
        }

        public IntPtr Handle => _handle;

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => typeof(Object);

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            _handle = value;
        }

        /// <summary>
        /// Always null here, for any handle; Xamarin.Android returns the managed wrapper for a
        /// non-null handle.
        /// </summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class => null;

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class => null;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    [Register("java/lang/String", DoNotGenerateAcw = true)]
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }

    public class SecurityException : System.Exception
    {
        public SecurityException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
    }

    public class HttpURLConnection : Java.Lang.Object
    {
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language)
        {
            Language = language;
        }

        public static Locale Default { get; set; } = new Locale(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);

        public string Language { get; }
    }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        private readonly JObject _json;

        public JSONObject(string json)
        {
            _json = JObject.Parse(json);
        }

        public bool Has(string name) => _json[name] != null;

        public string GetString(string name) => (string)_json[name] ?? throw new JSONException("No value for " + name);
    }

    public class JSONException : System.Exception
    {
        public JSONException(string message) : base(message)
        {
        }
    }
}
