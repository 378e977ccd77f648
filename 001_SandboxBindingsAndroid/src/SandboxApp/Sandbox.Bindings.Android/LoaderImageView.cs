using System;
using Android.Runtime;
using Android.Widget;
using Android.Content;
using Android.Util;

namespace Com.Bratator.Loaderviewlibrary
{
    [Register(@"com/bratator/loaderviewlibrary/LoaderImageView", DoNotGenerateAcw = true)]
    public partial class LoaderImageView : ImageView, ILoaderView
    {
        
        internal static IntPtr java_class_handle;
        internal static IntPtr class_ref
        {
            get
            {
                return JNIEnv.FindClass("com/bratator/loaderviewlibrary/LoaderImageView", ref java_class_handle);
            }
        }

        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        protected override Type ThresholdType
        {
            get { return typeof(LoaderImageView); }
        }

        protected LoaderImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        static IntPtr id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_II;
        static IntPtr id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_I;
        static IntPtr id_ctor_Landroid_content_Context_Landroid_util_AttributeSet_;
        static IntPtr id_ctor_Landroid_content_Context_;

        static Delegate cb_setRectColor_Landroid_graphics_Paint_;
        static Delegate GetSetRectColor_Landroid_graphics_Paint_Handler()
        {
            if (cb_setRectColor_Landroid_graphics_Paint_ == null)
                cb_setRectColor_Landroid_graphics_Paint_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_SetRectColor_Landroid_graphics_Paint_);
            return cb_setRectColor_Landroid_graphics_Paint_;
        }

        static void n_SetRectColor_Landroid_graphics_Paint_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            LoaderImageView __this = Java.Lang.Object.GetObject<LoaderImageView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            Android.Graphics.Paint p0 = Java.Lang.Object.GetObject<Android.Graphics.Paint>(native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SetRectColor(p0);
        }

        static IntPtr id_setRectColor_Landroid_graphics_Paint_;

        static Delegate cb_valueSet;
        static Delegate GetValueSetHandler()
        {
            if (cb_valueSet == null)
                cb_valueSet = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, bool>)n_ValueSet);
            return cb_valueSet;
        }

        static bool n_ValueSet(IntPtr jnienv, IntPtr native__this)
        {
            LoaderImageView __this = Java.Lang.Object.GetObject<LoaderImageView>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.ValueSet();
        }

        static IntPtr id_valueSet;

        // Metadata.xml XPath method reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='LoaderImageView']/method[@name='valueSet' and count(parameter)=0]"
        [Register("valueSet", "()Z", "GetValueSetHandler")]
        public virtual bool ValueSet()
        {
            if (id_valueSet == IntPtr.Zero)
                id_valueSet = JNIEnv.GetMethodID(class_ref, "valueSet", "()Z");
            
			try {
				if (GetType() == ThresholdType)
					return JNIEnv.CallBooleanMethod(Handle, id_valueSet);
				else
					return JNIEnv.CallNonvirtualBooleanMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "valueSet", "()Z"));
			} finally {
			}
		}
    }
}
