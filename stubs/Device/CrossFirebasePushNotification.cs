// Stand-in for Plugin.FirebasePushNotification: the device's push client keeps the topics it
// is subscribed to, and Deliver plays the push service's part, raising OnNotificationReceived
// only for a topic the device is subscribed to.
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

    public class FirebasePushNotification
    {
        public readonly HashSet<string> Topics = new HashSet<string>();

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationDeleted;

        public event Action<string, bool> SubscriptionChanged;

        public void Subscribe(string topic)
        {
            lock (Topics) Topics.Add(topic);
            SubscriptionChanged?.Invoke(topic, true);
        }

        public void Unsubscribe(string topic)
        {
            lock (Topics) Topics.Remove(topic);
            SubscriptionChanged?.Invoke(topic, false);
        }

        /// <summary>The push service sends a message with this body to a topic.</summary>
        public bool Deliver(string topic, string body)
        {
            lock (Topics)
                if (!Topics.Contains(topic)) return false;
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs
            {
                Data = new Dictionary<string, object> { { "body", body }, { "topic", topic } }
            });
            return true;
        }

        /// <summary>Forgets topics and handlers, as a fresh install would.</summary>
        public void Reset()
        {
            lock (Topics) Topics.Clear();
            OnTokenRefresh = null;
            OnNotificationReceived = null;
            OnNotificationOpened = null;
            OnNotificationDeleted = null;
        }
    }

    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotification Current { get; } = new FirebasePushNotification();
    }
}
