/*
 * Exposes the Java library's build constants to C# and lets C# create or wrap instances of its
 * Java BuildConfig class. The constants are compile-time values, while class_ref resolves the Java
 * class on demand for the constructor and for the threshold members that Java.Lang.Object uses.
 * Warning 1591, which reports a missing XML doc comment on a public member, is turned off for this
 * file and restored at its end.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;

namespace Com.Bratator.Loaderviewlibrary {
	
	/// <summary>Auto-generated BuildConfig constants</summary>
	[global::Android.Runtime.Register ("com/bratator/loaderviewlibrary/BuildConfig", DoNotGenerateAcw=true)]
	public sealed class BuildConfig : global::Java.Lang.Object {
		/// <summary>
		/// Each Register attribute ties a constant to the Java static field of that name; because
		/// these are const, callers compile the value in and only see a changed value once they are
		/// recompiled.
		/// </summary>
		[global::Android.Runtime.Register ("DEBUG")]
		public const bool Debug = false;
		
		// Metadata.xml XPath class reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='BuildConfig']"
		[global::Android.Runtime.Register ("APPLICATION_ID")]
		public const string ApplicationId = "com.bratator.loaderviewlibrary";
		
		// Metadata.xml XPath class reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='BuildConfig']"
		[global::Android.Runtime.Register ("BUILD_TYPE")]
		public const string BuildType = "release";
		
		// Metadata.xml XPath class reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='BuildConfig']"
		[global::Android.Runtime.Register ("FLAVOR")]
		public const string Flavor = "";
		
		// Metadata.xml XPath class reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='BuildConfig']"
		[global::Android.Runtime.Register ("VERSION_CODE")]
		public const int VersionCode = 6;
		
		// Metadata.xml XPath class reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='BuildConfig']"
		[global::Android.Runtime.Register ("VERSION_NAME")]
		public const string VersionName = "1.1.1";
		
		/// <summary>
		/// Cache for the Java class reference; FindClass fills it through the ref argument on first
		/// access and returns the cached value afterwards.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/bratator/loaderviewlibrary/BuildConfig", ref java_class_handle);
			}
		}
		
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (BuildConfig); }
		}

		/// <summary>
		/// Wraps a Java object that already exists; transfer says whether this wrapper takes over
		/// the passed reference.
		/// </summary>
		internal BuildConfig (IntPtr javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{
		}

		static IntPtr id_ctor;
		
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.bratator.loaderviewlibrary']/class[@name='BuildConfig']/constructor[@name='BuildConfig' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public BuildConfig ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle already set means this peer was bound to a Java object before the body ran,
			// so no second Java instance is created.
			if (Handle != IntPtr.Zero)
				return;
			
			try {
				// A managed subclass has its own Java class, so the instance is created from
				// GetType() and the "()V" signature instead of from BuildConfig's class.
				if (GetType () != typeof (BuildConfig)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
				// The constructor's method ID is looked up once and kept in the static field for
				// later constructions.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}
		
	}
}

#pragma warning restore 1591
