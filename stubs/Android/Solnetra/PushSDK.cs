// Stand-in for the push SDK's managed types that the 010 binding lacks: PushNotificationsManager (the SDK's
// com/solnetra/Solnetra class, with the device's push token) and Solnetra.Notification.PushMessage (a received
// push: its text and its custom data JSON). Solnetra.Internal.Utils is a namespace the driver app imports.
using System;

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
}

namespace Solnetra.Internal.Utils
{
    public class PWLog : Java.Lang.Object
    {
    }
}
