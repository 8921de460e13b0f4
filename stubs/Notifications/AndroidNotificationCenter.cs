// Stand-in for Unity Mobile Notifications on Android: records and logs the channels and the scheduled and cancelled notifications.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Notifications.Android {
    public enum Importance { None = 0, Low = 2, Default = 3, High = 4 }

    public struct AndroidNotificationChannel {
        public string Id { get; set; }
        public string Name { get; set; }
        public Importance Importance { get; set; }
        public string Description { get; set; }
    }

    public struct AndroidNotification {
        public string Title { get; set; }
        public string Text { get; set; }
        public UnityEngine.Color? Color { get; set; }
        public DateTime FireTime { get; set; }
        public string SmallIcon { get; set; }
        public string LargeIcon { get; set; }
    }

    public class AndroidNotificationIntentData {
        public int Id { get; }
        public string Channel { get; }
        public AndroidNotification Notification { get; }

        public AndroidNotificationIntentData(int id, string channel, AndroidNotification notification) {
            Id = id;
            Channel = channel;
            Notification = notification;
        }
    }

    public static class AndroidNotificationCenter {
        public delegate void NotificationReceivedCallback(AndroidNotificationIntentData data);

        /// <summary>
        /// Nothing in this stub raises this event, unlike the plugin, which calls it when a
        /// notification arrives while the app is running.
        /// </summary>
        public static event NotificationReceivedCallback OnNotificationReceived;

        /// <summary>Registered channels by id.</summary>
        public static readonly Dictionary<string, AndroidNotificationChannel> channels = new Dictionary<string, AndroidNotificationChannel>();

        /// <summary>Notifications waiting for their fire time, by id.</summary>
        public static readonly Dictionary<int, AndroidNotificationIntentData> scheduledNotifications = new Dictionary<int, AndroidNotificationIntentData>();

        /// <summary>What GetLastNotificationIntent answers; null means the app was not opened from a notification.</summary>
        public static AndroidNotificationIntentData lastNotificationIntent;

        static AndroidNotificationCenter() {
            Engine.Resetting += () => {
                channels.Clear();
                scheduledNotifications.Clear();
                lastNotificationIntent = null;
                OnNotificationReceived = null;
            };
        }

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel) {
            if (string.IsNullOrEmpty(channel.Id)) throw new ArgumentException("Cannot register notification channel, the channel ID is not specified.");
            channels[channel.Id] = channel;
            Debug.Log("Notification channel registered: " + channel.Id);
        }

        public static void SendNotificationWithExplicitID(AndroidNotification notification, string channelId, int id) {
            if (!channels.ContainsKey(channelId ?? "")) Debug.LogWarning("Notification channel '" + channelId + "' is not registered");
            // Scheduling only stores the notification here and nothing fires at FireTime, whereas
            // the plugin has Android post it at that time.
            scheduledNotifications[id] = new AndroidNotificationIntentData(id, channelId, notification);
            Debug.Log($"Notification {id} scheduled for {notification.FireTime:yyyy-MM-dd HH:mm}: {notification.Title}");
        }

        public static void CancelScheduledNotification(int id) {
            if (scheduledNotifications.Remove(id)) Debug.Log($"Notification {id} cancelled");
        }

        /// <summary>
        /// Only logs in this stub; the plugin removes the app's shown notifications from the status
        /// bar.
        /// </summary>
        public static void CancelAllDisplayedNotifications() => Debug.Log("Displayed notifications cleared");

        public static void CancelAllScheduledNotifications() {
            scheduledNotifications.Clear();
            Debug.Log("Scheduled notifications cancelled");
        }

        public static void CancelAllNotifications() {
            CancelAllScheduledNotifications();
            CancelAllDisplayedNotifications();
        }

        public static AndroidNotificationIntentData GetLastNotificationIntent() => lastNotificationIntent;
    }
}
