// Stand-in for the push SDK's managed types that the binding Solnetra.Droid.Bindings lacks: PushNotificationsManager (the SDK's
// com/solnetra/Solnetra class, with the device's push token) and Solnetra.Notification.PushMessage (a received
// push: its text and its custom data JSON), and the Java side's isAppOnForeground, which Solnetra.Droid.Bindings calls
// through JNI. Solnetra.Internal.Utils is a namespace the driver app imports.
using System;
using System.Runtime.CompilerServices;
using Android.StandIn;

namespace Solnetra
{
    public class PushNotificationsManager : Java.Lang.Object
    {
        public static PushNotificationsManager Instance { get; } = new PushNotificationsManager();

        // The token this device is known by to the push service.
        public string PushToken { get; } = "push-" + Guid.NewGuid().ToString("N");
    }
}

namespace Solnetra.Notification
{
    public class PushMessage : Java.Lang.Object
    {
        public PushMessage(string message, string customData)
        {
            Message = message;
            CustomData = customData;
        }

        public string Message { get; }

        public string CustomData { get; }
    }

    // The SDK's Java NotificationServiceExtension, put into the JNI stand-in when this assembly loads.
    internal static class NotificationServiceExtensionJava
    {
        [ModuleInitializer]
        internal static void Register() =>
            Android.Runtime.JNIEnv.ImplementJavaMethod("com/solnetra/notification/NotificationServiceExtension", "isAppOnForeground", "()Z", self => IsAppOnForeground());

        // An activity of the app is in front, resumed: no other app's screen, nor the permission dialog, is over it.
        private static bool IsAppOnForeground()
        {
            var inFront = false;
            Platform.Ui.Invoke(() => inFront = Platform.Top?.Resumed == true);
            return inFront;
        }
    }
}

namespace Solnetra.Internal.Utils
{
    public class PWLog : Java.Lang.Object
    {
    }
}

namespace System.Runtime.CompilerServices
{
    // Not in netstandard2.0: the compiler runs a method so marked when the assembly is first used.
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
