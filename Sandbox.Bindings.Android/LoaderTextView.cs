/*
 * Binds the Java LoaderTextView, a TextView subclass implementing LoaderView, so C# code can
 * create it, call setRectColor and valueSet, and subclass it. Each of the four constructors either
 * keeps a handle that is already set, asks the runtime to build the Java class of a managed
 * subclass by signature, or invokes this class's Java constructor through a method ID cached in a
 * static field. C# calls travel to Java through JNI, while the n_ callbacks, located through each
 * Register connector, route calls made in Java back to the C# virtual methods. Invalidate for
 * ILoaderView is inherited from the view class.
 */
using System;
using Android.Runtime;
using Android.Widget;
using Android.Content;
using Android.Util;

namespace Com.Bratator.Loaderviewlibrary
{
    [Register(@"com/bratator/loaderviewlibrary/LoaderTextView", DoNotGenerateAcw = true)]
    public partial class LoaderTextView : TextView, ILoaderView
    {
        
        /// <summary>
        /// Holds the Java class reference once FindClass has resolved it through the ref argument;
        /// later reads of class_ref reuse it.
        /// </summary>
        internal static IntPtr java_class_handle;
        internal static IntPtr class_ref
        {
            get
            {
                return JNIEnv.FindClass("com/bratator/loaderviewlibrary/LoaderTextView", ref java_class_handle);
            }
        }

        /// <summary>
        /// SetRectColor and ValueSet check GetType() against ThresholdType and target
        /// ThresholdClass in their nonvirtual calls; both name LoaderTextView itself, even in a
        /// managed subclass that leaves them alone.
        /// </summary>
        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        protected override Type ThresholdType
        {
            get { return typeof(LoaderTextView); }
        }

        /// <summary>
        /// Wraps a Java object that already exists, for example one the runtime hands back from
        /// Java; no Java constructor runs.
        /// </summary>
        protected LoaderTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Per-signature constructor IDs, zero until the matching constructor first runs for the
        /// plain LoaderTextView type.
        /// </summary>
        static IntPtr id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_II;
        static IntPtr id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_I;
        static IntPtr id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_;
        static IntPtr id_ctor_Landroid_content_Context_;

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderTextView']/constructor[@name='LoaderTextView' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
        [Register(".ctor", "(Landroid/content/Context;)V", "")]
        public unsafe LoaderTextView(Context p0) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // If the managed peer was already bound to a Java object, the handle is set and
            // creating another Java instance would orphan one.
            if (Handle != IntPtr.Zero)
                return;

            try {
                // The one-element array carries the context's Java reference to whichever creation
                // path runs below.
                JValue* __args = stackalloc JValue[1];
                __args[0] = new JValue(p0);
                // When a managed class derives from LoaderTextView, its own Java class must be
                // created so calls from Java can reach the subclass, so the runtime creates it by
                // GetType() and signature instead of using class_ref.
                if (GetType() != typeof(LoaderTextView)) {
                    SetHandle(
                            JNIEnv.StartCreateInstance(GetType(), "(Landroid/content/Context;)V", __args),
                            JniHandleOwnership.TransferLocalRef);
                    JNIEnv.FinishCreateInstance(Handle, "(Landroid/content/Context;)V", __args);
                    return;
                }

                // Reached only by the plain type; the ID found against LoaderTextView's class is
                // kept for every later construction.
                if (id_ctor_Landroid_content_Context_ == IntPtr.Zero)
                    id_ctor_Landroid_content_Context_ = JNIEnv.GetMethodID(class_ref, "<init>", "(Landroid/content/Context;)V");
                // StartCreateInstance allocates the Java object, SetHandle takes over its local
                // reference, and only then does FinishCreateInstance run the Java constructor, so
                // this wrapper owns the handle while that constructor runs.
                SetHandle(
                        JNIEnv.StartCreateInstance(class_ref, id_ctor_Landroid_content_Context_, __args),
                        JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor_Landroid_content_Context_, __args);
            } finally {
            }
        }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderTextView']/constructor[@name='LoaderTextView' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='android.util.AttributeSet']]"
        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;)V", "")]
        public unsafe LoaderTextView(Context p0, IAttributeSet p1) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // Follows the same path as the one-argument constructor, adding the attribute set as
            // the second argument.
            if (Handle != IntPtr.Zero)
                return;

            try {
                JValue* __args = stackalloc JValue[2];
                __args[0] = new JValue(p0);
                __args[1] = new JValue(p1);
                // For example, a managed class derived from LoaderTextView built with (context,
                // attrs) lands here and creates its own Java class with the signature
                // (Landroid/content/Context;Landroid/util/AttributeSet;)V.
                if (GetType() != typeof(LoaderTextView)) {
                    SetHandle(
                            JNIEnv.StartCreateInstance(GetType(), "(Landroid/content/Context;Landroid/util/AttributeSet;)V", __args),
                            JniHandleOwnership.TransferLocalRef);
                    JNIEnv.FinishCreateInstance(Handle, "(Landroid/content/Context;Landroid/util/AttributeSet;)V", __args);
                    return;
                }

                if (id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_ == IntPtr.Zero)
                    id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_ = JNIEnv.GetMethodID(class_ref, "<init>", "(Landroid/content/Context;Landroid/util/AttributeSet;)V");
                SetHandle(
                        JNIEnv.StartCreateInstance(class_ref, id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_, __args),
                        JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_, __args);
            } finally {
            }
        }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderTextView']/constructor[@name='LoaderTextView' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='android.util.AttributeSet'] and parameter[3][@type='int']]"
        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;I)V", "")]
        public unsafe LoaderTextView(Context p0, IAttributeSet p1, int p2) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            if (Handle != IntPtr.Zero)
                return;

            try {
                JValue* __args = stackalloc JValue[3];
                __args[0] = new JValue(p0);
                __args[1] = new JValue(p1);
                __args[2] = new JValue(p2);
                if (GetType() != typeof(LoaderTextView)) {
                    SetHandle(
                            JNIEnv.StartCreateInstance(GetType(), "(Landroid/content/Context;Landroid/util/AttributeSet;I)V", __args),
                            JniHandleOwnership.TransferLocalRef);
                    JNIEnv.FinishCreateInstance(Handle, "(Landroid/content/Context;Landroid/util/AttributeSet;I)V", __args);
                    return;
                }

                if (id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_I == IntPtr.Zero)
                    id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_I = JNIEnv.GetMethodID(class_ref, "<init>", "(Landroid/content/Context;Landroid/util/AttributeSet;I)V");
                SetHandle(
                        JNIEnv.StartCreateInstance(class_ref, id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_I, __args),
                        JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_I, __args);
            } finally {
            }
        }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderTextView']/constructor[@name='LoaderTextView' and count(parameter)=4 and parameter[1][@type='android.content.Context'] and parameter[2][@type='android.util.AttributeSet'] and parameter[3][@type='int'] and parameter[4][@type='int']]"
        [Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;II)V", "")]
        public unsafe LoaderTextView(Context p0, IAttributeSet p1, int p2, int p3) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // II in the signature stands for the two ints p2 and p3, placed after the context and
            // the attribute set in that order.
            if (Handle != IntPtr.Zero)
                return;

            try {
                JValue* __args = stackalloc JValue[4];
                __args[0] = new JValue(p0);
                __args[1] = new JValue(p1);
                __args[2] = new JValue(p2);
                __args[3] = new JValue(p3);
                if (GetType() != typeof(LoaderTextView)) {
                    SetHandle(
                            JNIEnv.StartCreateInstance(GetType(), "(Landroid/content/Context;Landroid/util/AttributeSet;II)V", __args),
                            JniHandleOwnership.TransferLocalRef);
                    JNIEnv.FinishCreateInstance(Handle, "(Landroid/content/Context;Landroid/util/AttributeSet;II)V", __args);
                    return;
                }

                if (id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_II == IntPtr.Zero)
                    id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_II = JNIEnv.GetMethodID(class_ref, "<init>", "(Landroid/content/Context;Landroid/util/AttributeSet;II)V");
                SetHandle(
                        JNIEnv.StartCreateInstance(class_ref, id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_II, __args),
                        JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_II, __args);
            } finally {
            }
        }

        static Delegate cb_setRectColor_Landroid_graphics_Paint_;
        /// <summary>
        /// Returned to the runtime through the connector string on SetRectColor when it registers
        /// the native method for a managed subclass's Java class; created on first request and
        /// cached.
        /// </summary>
        static Delegate GetSetRectColor_Landroid_graphics_Paint_Handler()
        {
            if (cb_setRectColor_Landroid_graphics_Paint_ == null)
                cb_setRectColor_Landroid_graphics_Paint_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SetRectColor_Landroid_graphics_Paint_);
            return cb_setRectColor_Landroid_graphics_Paint_;
        }

        /// <summary>
        /// Called from Java when setRectColor runs on an instance backed by a managed subclass; the
        /// JNI call owns both handles, hence DoNotTransfer, and the virtual C# SetRectColor runs so
        /// an override is reached.
        /// </summary>
        static void n_SetRectColor_Landroid_graphics_Paint_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            LoaderTextView __this = Java.Lang.Object.GetObject<LoaderTextView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            Android.Graphics.Paint p0 = Java.Lang.Object.GetObject<Android.Graphics.Paint>(native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SetRectColor(p0);
        }

        /// <summary>
        /// Shared by all instances since class_ref never changes; set on the first call.
        /// </summary>
        static IntPtr id_setRectColor_Landroid_graphics_Paint_;

        // Metadata.xml XPath method reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderTextView']/method[@name='setRectColor' and count(parameter)=1 and parameter[1][@type='android.graphics.Paint']]"
        [Register("setRectColor", "(Landroid/graphics/Paint;)V", "GetSetRectColor_Landroid_graphics_Paint_Handler")]
        public virtual unsafe void SetRectColor(global::Android.Graphics.Paint p0)
        {
            if (id_setRectColor_Landroid_graphics_Paint_ == IntPtr.Zero)
                id_setRectColor_Landroid_graphics_Paint_ = JNIEnv.GetMethodID(class_ref, "setRectColor", "(Landroid/graphics/Paint;)V");
            try {
                JValue* __args = stackalloc JValue[1];
                __args[0] = new JValue(p0);

                // A plain LoaderTextView uses an ordinary virtual JNI call. For a managed subclass
                // the call is made nonvirtually on this class's Java method, because virtual
                // dispatch would go back through the subclass's Java class into the C# override
                // and recurse whenever that override calls base. This branch fetches its method ID
                // on each call.
                if (GetType() == ThresholdType)
                    JNIEnv.CallVoidMethod(Handle, id_setRectColor_Landroid_graphics_Paint_, __args);
                else
                    JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setRectColor", "(Landroid/graphics/Paint;)V"), __args);
            } finally {
            }
        }

        static Delegate cb_valueSet;
        /// <summary>
        /// Same lazy, cached creation as the setRectColor handler.
        /// </summary>
        static Delegate GetValueSetHandler()
        {
            if (cb_valueSet == null)
                cb_valueSet = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, bool>)n_ValueSet);
            return cb_valueSet;
        }

        /// <summary>
        /// Receives Java's valueSet call for an instance backed by a managed subclass and returns
        /// the managed ValueSet result to Java as a boolean.
        /// </summary>
        static bool n_ValueSet(IntPtr jnienv, IntPtr native__this)
        {
            LoaderTextView __this = Java.Lang.Object.GetObject<LoaderTextView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.ValueSet();
        }

        static IntPtr id_valueSet;

        // Metadata.xml XPath method reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderTextView']/method[@name='valueSet' and count(parameter)=0]"
        [Register("valueSet", "()Z", "GetValueSetHandler")]
        public virtual bool ValueSet()
        {
            // The class_ref lookup still runs when the nonvirtual branch then resolves its own
            // method ID through ThresholdClass.
            if (id_valueSet == IntPtr.Zero)
                id_valueSet = JNIEnv.GetMethodID(class_ref, "valueSet", "()Z");
            
			try {
				// Dispatch follows SetRectColor: virtual for the plain type, nonvirtual to this
				// class's valueSet for a managed subclass, so a base call inside an override
				// cannot loop back into it.
				if (GetType() == ThresholdType)
					return JNIEnv.CallBooleanMethod(Handle, id_valueSet);
				else
					return JNIEnv.CallNonvirtualBooleanMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "valueSet", "()Z"));
			} finally {
			}
		}
    }
}
