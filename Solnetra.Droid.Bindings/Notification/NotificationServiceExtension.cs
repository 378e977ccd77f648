/*
 * Wraps a Java class through JNI so managed code can construct it, call its methods and override
 * some of them. Each Java method is looked up once with GetMethodID, its ID is cached in a static
 * field, and it is then invoked on Handle with arguments packed into a stack-allocated JValue
 * buffer. IsAppOnForeground, OnMessageOpened, OnMessageReceived and StartActivityForPushMessage
 * are virtual. Each is paired with a static delegate getter and an n_ callback, named in its
 * Register attribute, through which a call made in Java reaches a managed override. Inside those
 * virtual members, a managed subclass calls the Java implementation nonvirtually, so calling base
 * from an override does not loop back into itself.
 */
using System;
using Android.Runtime;

namespace Solnetra.Notification
{
    /// <summary>
    /// The Register name ties this type to the Java class. DoNotGenerateAcw is true, so no Java
    /// wrapper class is produced for this type itself.
    /// </summary>
    [global::Android.Runtime.RegisterAttribute("com/solnetra/notification/NotificationServiceExtension", DoNotGenerateAcw = true)]
    public class NotificationServiceExtension : global::Java.Lang.Object
    {
        /// <summary>
        /// The first read of class_ref has FindClass fill this handle; later reads reuse it instead
        /// of resolving the class again.
        /// </summary>
        internal static IntPtr java_class_handle;
        internal static IntPtr class_ref
        {
            get { return JNIEnv.FindClass("com/solnetra/notification/NotificationServiceExtension", ref java_class_handle); }
        }

        /// <summary>
        /// ThresholdClass and ThresholdType mark where the binding sits. The virtual members
        /// compare GetType() with ThresholdType to choose between virtual and nonvirtual Java
        /// dispatch.
        /// </summary>
        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        protected override global::System.Type ThresholdType
        {
            get { return typeof(NotificationServiceExtension); }
        }

        /// <summary>
        /// The runtime calls this to wrap a Java instance that already exists. transfer says
        /// whether the wrapper takes ownership of javaReference.
        /// </summary>
        protected NotificationServiceExtension(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Caches the method ID of the no-argument Java constructor after its first lookup.
        /// </summary>
        static IntPtr id_ctor;
        [global::Android.Runtime.RegisterAttribute(".ctor", "()V", "")]
        public unsafe NotificationServiceExtension()
            : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A non-zero Handle means a Java peer is already attached to this object, so no second
            // Java instance is created.
            if (Handle != IntPtr.Zero)
                return;

            // For a managed subclass, the instance is created from the subclass's own type. The
            // resulting Java object can then route overridden methods back to managed code.
            if (GetType() != typeof(NotificationServiceExtension))
            {
                SetHandle(
                        global::Android.Runtime.JNIEnv.StartCreateInstance(GetType(), "()V"),
                        JniHandleOwnership.TransferLocalRef);
                // StartCreateInstance only allocates; FinishCreateInstance runs the "()V"
                // constructor on the new handle. TransferLocalRef lets the wrapper take over the
                // local reference.
                global::Android.Runtime.JNIEnv.FinishCreateInstance(Handle, "()V");
                return;
            }

            // Only for the exact bound type: the Java class is instantiated directly through its
            // cached <init> ID.
            if (id_ctor == IntPtr.Zero)
                id_ctor = JNIEnv.GetMethodID(class_ref, "<init>", "()V");
            SetHandle(
                    global::Android.Runtime.JNIEnv.StartCreateInstance(class_ref, id_ctor),
                    JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor);
        }

        static IntPtr id_getApplicationContext;
        protected global::Android.Content.Context ApplicationContext
        {
            [global::Android.Runtime.RegisterAttribute("getApplicationContext", "()Landroid/content/Context;", "GetGetApplicationContextHandler")]
            get
            {
                // The method ID is resolved on first access and reused after that. The returned
                // context wrapper takes ownership of the local reference from CallObjectMethod.
                if (id_getApplicationContext == IntPtr.Zero)
                    id_getApplicationContext = JNIEnv.GetMethodID(class_ref, "getApplicationContext", "()Landroid/content/Context;");
                return global::Java.Lang.Object.GetObject<global::Android.Content.Context>(JNIEnv.CallObjectMethod(Handle, id_getApplicationContext), JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// Holds the delegate created once by GetIsAppOnForegroundHandler, so each later call
        /// returns the same instance.
        /// </summary>
        static Delegate cb_isAppOnForeground;
#pragma warning disable 0169
        /// <summary>
        /// This getter is reached only by the name in the Register attribute on IsAppOnForeground.
        /// The delegate it returns is what Java calls into when a subclass overrides the property.
        /// </summary>
        static Delegate GetIsAppOnForegroundHandler()
        {
            if (cb_isAppOnForeground == null)
                cb_isAppOnForeground = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, bool>)n_IsAppOnForeground);
            return cb_isAppOnForeground;
        }

        /// <summary>
        /// Java calls this with its own references. DoNotTransfer leaves them owned by the caller.
        /// Reading the virtual property runs any managed override.
        /// </summary>
        static bool n_IsAppOnForeground(IntPtr jnienv, IntPtr native__this)
        {
            global::Solnetra.Notification.NotificationServiceExtension __this = global::Java.Lang.Object.GetObject<global::Solnetra.Notification.NotificationServiceExtension>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.IsAppOnForeground;
        }
#pragma warning restore 0169

        static IntPtr id_isAppOnForeground;
        protected virtual bool IsAppOnForeground
        {
            [global::Android.Runtime.RegisterAttribute("isAppOnForeground", "()Z", "GetIsAppOnForegroundHandler")]
            get
            {
                if (id_isAppOnForeground == IntPtr.Zero)
                    id_isAppOnForeground = JNIEnv.GetMethodID(class_ref, "isAppOnForeground", "()Z");
                // On the exact type a virtual call is enough. A subclass instead calls
                // ThresholdClass's implementation nonvirtually; a virtual call would reach the
                // Java override, which routes back to the managed override and recurses. The
                // nonvirtual method ID is looked up on every call, not cached.
                if (GetType() == ThresholdType)
                    return JNIEnv.CallBooleanMethod(Handle, id_isAppOnForeground);
                else
                    return JNIEnv.CallNonvirtualBooleanMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "isAppOnForeground", "()Z"));
            }
        }

        /// <summary>
        /// Caches the method ID for the Java handleMessage(Bundle).
        /// </summary>
        static IntPtr id_handleMessage_Landroid_os_Bundle_;
        [global::Android.Runtime.RegisterAttribute("handleMessage", "(Landroid/os/Bundle;)V", "")]
        public unsafe void HandleMessage(global::Android.OS.Bundle p0)
        {
            // HandleMessage is not virtual and has no callback, so every call dispatches virtually
            // on the Java object.
            if (id_handleMessage_Landroid_os_Bundle_ == IntPtr.Zero)
                id_handleMessage_Landroid_os_Bundle_ = JNIEnv.GetMethodID(class_ref, "handleMessage", "(Landroid/os/Bundle;)V");
            // The one-slot buffer holds the Bundle's JNI value. It lives only on this stack frame,
            // which is long enough for the synchronous call.
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            JNIEnv.CallVoidMethod(Handle, id_handleMessage_Landroid_os_Bundle_, __args);
        }

        /// <summary>
        /// Caches the method ID for handleNotification(Bundle). HandleNotification follows the same
        /// non-virtual path as HandleMessage.
        /// </summary>
        static IntPtr id_handleNotification_Landroid_os_Bundle_;
        [global::Android.Runtime.RegisterAttribute("handleNotification", "(Landroid/os/Bundle;)V", "")]
        public unsafe void HandleNotification(global::Android.OS.Bundle p0)
        {
            if (id_handleNotification_Landroid_os_Bundle_ == IntPtr.Zero)
                id_handleNotification_Landroid_os_Bundle_ = JNIEnv.GetMethodID(class_ref, "handleNotification", "(Landroid/os/Bundle;)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            JNIEnv.CallVoidMethod(Handle, id_handleNotification_Landroid_os_Bundle_, __args);
        }

        /// <summary>
        /// Caches the delegate for OnMessageOpened callbacks coming from Java.
        /// </summary>
        static Delegate cb_onMessageOpened_Lcom_solnetra_notification_PushMessage_;
#pragma warning disable 0169
        /// <summary>
        /// Named in the Register attribute on OnMessageOpened. It wraps n_OnMessageOpened once and
        /// returns the cached delegate.
        /// </summary>
        static Delegate GetOnMessageOpened_Lcom_solnetra_notification_PushMessage_Handler()
        {
            if (cb_onMessageOpened_Lcom_solnetra_notification_PushMessage_ == null)
                cb_onMessageOpened_Lcom_solnetra_notification_PushMessage_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_OnMessageOpened_Lcom_solnetra_notification_PushMessage_);
            return cb_onMessageOpened_Lcom_solnetra_notification_PushMessage_;
        }

        static void n_OnMessageOpened_Lcom_solnetra_notification_PushMessage_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Solnetra.Notification.NotificationServiceExtension __this = global::Java.Lang.Object.GetObject<global::Solnetra.Notification.NotificationServiceExtension>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The PushMessage argument is wrapped without taking ownership, because the JNI
            // reference belongs to the Java caller.
            global::Solnetra.Notification.PushMessage p0 = global::Java.Lang.Object.GetObject<global::Solnetra.Notification.PushMessage>(native_p0, JniHandleOwnership.DoNotTransfer);
            __this.OnMessageOpened(p0);
        }
#pragma warning restore 0169

        static IntPtr id_onMessageOpened_Lcom_solnetra_notification_PushMessage_;
        [global::Android.Runtime.RegisterAttribute("onMessageOpened", "(Lcom/solnetra/notification/PushMessage;)V", "GetOnMessageOpened_Lcom_solnetra_notification_PushMessage_Handler")]
        protected virtual unsafe void OnMessageOpened(global::Solnetra.Notification.PushMessage p0)
        {
            if (id_onMessageOpened_Lcom_solnetra_notification_PushMessage_ == IntPtr.Zero)
                id_onMessageOpened_Lcom_solnetra_notification_PushMessage_ = JNIEnv.GetMethodID(class_ref, "onMessageOpened", "(Lcom/solnetra/notification/PushMessage;)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            // As in IsAppOnForeground, a subclass makes a nonvirtual call so a base call from an
            // override reaches the Java implementation, not the override again.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_onMessageOpened_Lcom_solnetra_notification_PushMessage_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "onMessageOpened", "(Lcom/solnetra/notification/PushMessage;)V"), __args);
        }

        /// <summary>
        /// Caches the delegate for OnMessageReceived callbacks; its signature returns bool back to
        /// Java.
        /// </summary>
        static Delegate cb_onMessageReceived_Lcom_solnetra_notification_PushMessage_;
#pragma warning disable 0169
        static Delegate GetOnMessageReceived_Lcom_solnetra_notification_PushMessage_Handler()
        {
            if (cb_onMessageReceived_Lcom_solnetra_notification_PushMessage_ == null)
                cb_onMessageReceived_Lcom_solnetra_notification_PushMessage_ = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr, bool>)n_OnMessageReceived_Lcom_solnetra_notification_PushMessage_);
            return cb_onMessageReceived_Lcom_solnetra_notification_PushMessage_;
        }

        /// <summary>
        /// Resolves the managed peer and argument, then returns the override's bool to the Java
        /// caller unchanged.
        /// </summary>
        static bool n_OnMessageReceived_Lcom_solnetra_notification_PushMessage_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Solnetra.Notification.NotificationServiceExtension __this = global::Java.Lang.Object.GetObject<global::Solnetra.Notification.NotificationServiceExtension>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Solnetra.Notification.PushMessage p0 = global::Java.Lang.Object.GetObject<global::Solnetra.Notification.PushMessage>(native_p0, JniHandleOwnership.DoNotTransfer);
            bool __ret = __this.OnMessageReceived(p0);
            return __ret;
        }
#pragma warning restore 0169

        static IntPtr id_onMessageReceived_Lcom_solnetra_notification_PushMessage_;
        /// <summary>
        /// Returns whatever boolean the selected Java implementation yields, through the same
        /// virtual-or-nonvirtual choice as the other overridable members.
        /// </summary>
        [global::Android.Runtime.RegisterAttribute("onMessageReceived", "(Lcom/solnetra/notification/PushMessage;)Z", "GetOnMessageReceived_Lcom_solnetra_notification_PushMessage_Handler")]
        protected virtual unsafe bool OnMessageReceived(global::Solnetra.Notification.PushMessage p0)
        {
            if (id_onMessageReceived_Lcom_solnetra_notification_PushMessage_ == IntPtr.Zero)
                id_onMessageReceived_Lcom_solnetra_notification_PushMessage_ = JNIEnv.GetMethodID(class_ref, "onMessageReceived", "(Lcom/solnetra/notification/PushMessage;)Z");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            bool __rm;
            if (GetType() == ThresholdType)
                __rm = JNIEnv.CallBooleanMethod(Handle, id_onMessageReceived_Lcom_solnetra_notification_PushMessage_, __args);
            else
                __rm = JNIEnv.CallNonvirtualBooleanMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "onMessageReceived", "(Lcom/solnetra/notification/PushMessage;)Z"), __args);
            return __rm;
        }

        /// <summary>
        /// Caches the delegate for StartActivityForPushMessage callbacks coming from Java.
        /// </summary>
        static Delegate cb_startActivityForPushMessage_Lcom_solnetra_notification_PushMessage_;
#pragma warning disable 0169
        static Delegate GetStartActivityForPushMessage_Lcom_solnetra_notification_PushMessage_Handler()
        {
            if (cb_startActivityForPushMessage_Lcom_solnetra_notification_PushMessage_ == null)
                cb_startActivityForPushMessage_Lcom_solnetra_notification_PushMessage_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>)n_StartActivityForPushMessage_Lcom_solnetra_notification_PushMessage_);
            return cb_startActivityForPushMessage_Lcom_solnetra_notification_PushMessage_;
        }

        /// <summary>
        /// Routes a Java call to the managed StartActivityForPushMessage, so a subclass override
        /// runs in place of the Java body.
        /// </summary>
        static void n_StartActivityForPushMessage_Lcom_solnetra_notification_PushMessage_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            global::Solnetra.Notification.NotificationServiceExtension __this = global::Java.Lang.Object.GetObject<global::Solnetra.Notification.NotificationServiceExtension>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            global::Solnetra.Notification.PushMessage p0 = global::Java.Lang.Object.GetObject<global::Solnetra.Notification.PushMessage>(native_p0, JniHandleOwnership.DoNotTransfer);
            __this.StartActivityForPushMessage(p0);
        }
#pragma warning restore 0169

        static IntPtr id_startActivityForPushMessage_Lcom_solnetra_notification_PushMessage_;
        [global::Android.Runtime.RegisterAttribute("startActivityForPushMessage", "(Lcom/solnetra/notification/PushMessage;)V", "GetStartActivityForPushMessage_Lcom_solnetra_notification_PushMessage_Handler")]
        protected virtual unsafe void StartActivityForPushMessage(global::Solnetra.Notification.PushMessage p0)
        {
            if (id_startActivityForPushMessage_Lcom_solnetra_notification_PushMessage_ == IntPtr.Zero)
                id_startActivityForPushMessage_Lcom_solnetra_notification_PushMessage_ = JNIEnv.GetMethodID(class_ref, "startActivityForPushMessage", "(Lcom/solnetra/notification/PushMessage;)V");
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            // A subclass calls the Java implementation nonvirtually, so a base call from an
            // override reaches Java and does not recurse.
            if (GetType() == ThresholdType)
                JNIEnv.CallVoidMethod(Handle, id_startActivityForPushMessage_Lcom_solnetra_notification_PushMessage_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "startActivityForPushMessage", "(Lcom/solnetra/notification/PushMessage;)V"), __args);
        }

    }
}
