/*
 * Wraps a Java object known only to implement LoaderView so C# can call invalidate, setRectColor
 * and valueSet on it, and supplies the native callbacks that forward calls from Java into a
 * managed implementation. Construction first checks the handle's class, then keeps a global
 * reference to the object's own runtime class. Each C# method looks up its method ID against that
 * class on first use, caches it per instance and calls through JNI. Dispose releases the class
 * reference and leaves class_ref at zero.
 */
using System;

using Android.Graphics;
using Android.Runtime;
using Android.Content;
using Android.Util;

namespace Com.Bratator.Loaderviewlibrary
{
    [Register("com/bratator/loaderviewlibrary/LoaderView", DoNotGenerateAcw = true)]
    internal partial class ILoaderViewInvoker : Java.Lang.Object, ILoaderView
    {
        /// <summary>
        /// Resolved once when the type is first used; Validate checks every incoming handle against
        /// it.
        /// </summary>
        static IntPtr java_class_ref = JNIEnv.FindClass("com/bratator/loaderviewlibrary/LoaderView");

        /// <summary>
        /// Global reference to the wrapped object's own class rather than to LoaderView, so method
        /// IDs resolve against the concrete class.
        /// </summary>
        IntPtr class_ref;

        /// <summary>
        /// Validate runs inside the base call, so a handle of the wrong class throws before the
        /// base wrapper takes it.
        /// </summary>
        public ILoaderViewInvoker(IntPtr handle, JniHandleOwnership transfer) : base(Validate(handle), transfer)
        {
            // GetObjectClass returns a local reference that is only valid in the current JNI
            // frame; it is promoted to a global reference for the life of this wrapper and the
            // local one is freed at once.
            IntPtr local_ref = JNIEnv.GetObjectClass(Handle);
            class_ref = JNIEnv.NewGlobalRef(local_ref);
            JNIEnv.DeleteLocalRef(local_ref);
        }

        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        protected override Type ThresholdType
        {
            get { return typeof(ILoaderViewInvoker); }
        }

        public static ILoaderView GetObject(IntPtr handle, JniHandleOwnership transfer)
        {
            return Java.Lang.Object.GetObject<ILoaderView>(handle, transfer);
        }

        static IntPtr Validate(IntPtr handle)
        {
            // For example, a handle to a plain Java object fails this check and the exception
            // message names its Java class and com.bratator.loaderviewlibrary.LoaderView.
            if (!JNIEnv.IsInstanceOf(handle, java_class_ref))
                throw new InvalidCastException(string.Format("Unable to convert instance of type '{0}' to type '{1}'.",
                        JNIEnv.GetClassNameFromInstance(handle), "com.bratator.loaderviewlibrary.LoaderView"));
            return handle;
        }

        protected override void Dispose(bool disposing)
        {
            // Zeroing after deletion makes a second Dispose call skip the delete instead of
            // freeing the same reference twice.
            if (class_ref != IntPtr.Zero)
                JNIEnv.DeleteGlobalRef(class_ref);
            class_ref = IntPtr.Zero;
            base.Dispose(disposing);
        }

        static Delegate cb_invalidate;
        /// <summary>
        /// Returns the delegate the runtime binds to Java's native invalidate; it is built on the
        /// first request and reused after that.
        /// </summary>
        static Delegate GetInvalidateHandler()
        {
            if (cb_invalidate == null)
                cb_invalidate = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr>)n_Invalidate);
            return cb_invalidate;
        }

        /// <summary>
        /// Entry point when Java calls invalidate: the handles belong to the JNI call, hence
        /// DoNotTransfer, and the call goes to the managed object bound to native__this.
        /// </summary>
        static void n_Invalidate(IntPtr jnienv, IntPtr native__this)
        {
            ILoaderView __this = Java.Lang.Object.GetObject<ILoaderView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.Invalidate();
        }

        /// <summary>
        /// Instance field because class_ref differs per wrapper; zero means the ID has not been
        /// looked up yet.
        /// </summary>
        IntPtr id_invalidate;
        public void Invalidate()
        {
            if (id_invalidate == IntPtr.Zero)
                id_invalidate = JNIEnv.GetMethodID(class_ref, "invalidate", "()V");
            JNIEnv.CallVoidMethod(Handle, id_invalidate);
        }

        static Delegate cb_setRectColor_Landroid_graphics_Paint_;
        static Delegate GetSetRectColor_Landroid_graphics_Paint_Handler()
        {
            if (cb_setRectColor_Landroid_graphics_Paint_ == null)
                cb_setRectColor_Landroid_graphics_Paint_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SetRectColor_Landroid_graphics_Paint_);
            return cb_setRectColor_Landroid_graphics_Paint_;
        }

        static void n_SetRectColor_Landroid_graphics_Paint_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            ILoaderView __this = Java.Lang.Object.GetObject<ILoaderView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            Android.Graphics.Paint p0 = Java.Lang.Object.GetObject<Android.Graphics.Paint>(native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SetRectColor(p0);
        }

        IntPtr id_setRectColor_Landroid_graphics_Paint_;
        public unsafe void SetRectColor(global::Android.Graphics.Paint p0)
        {
            if (id_setRectColor_Landroid_graphics_Paint_ == IntPtr.Zero)
                id_setRectColor_Landroid_graphics_Paint_ = JNIEnv.GetMethodID(class_ref, "setRectColor", "(Landroid/graphics/Paint;)V");
            // The JNI argument array lives on the stack only for the duration of this call.
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            JNIEnv.CallVoidMethod(Handle, id_setRectColor_Landroid_graphics_Paint_, __args);
        }

        static Delegate cb_valueSet;
        static Delegate GetValueSetHandler()
        {
            if (cb_valueSet == null)
                cb_valueSet = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, bool>)n_ValueSet);
            return cb_valueSet;
        }

        static bool n_ValueSet(IntPtr jnienv, IntPtr native__this)
        {
            ILoaderView __this = Java.Lang.Object.GetObject<ILoaderView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.ValueSet();
        }

        IntPtr id_valueSet;
        public bool ValueSet()
        {
            if (id_valueSet == IntPtr.Zero)
                id_valueSet = JNIEnv.GetMethodID(class_ref, "valueSet", "()Z");
            return JNIEnv.CallBooleanMethod(Handle, id_valueSet);
        }
    }
}
