// Stand-in for Plugin.FirebasePushNotification (not served here): the events the app attaches to.
// No push service exists here, so nothing raises them.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; set; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; set; }
        public string Identifier { get; set; }
    }

    public interface IFirebasePushNotification
    {
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new NoPushService();

        class NoPushService : IFirebasePushNotification
        {
            /// <summary>
            /// Adding or removing a handler does nothing here, so handlers are dropped and never
            /// called, unlike the plugin, which raises these events.
            /// </summary>
            public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh { add { } remove { } }
            public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived { add { } remove { } }
            public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened { add { } remove { } }
        }
    }
}
