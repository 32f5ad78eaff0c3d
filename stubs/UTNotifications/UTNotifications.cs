// Stand-in for the UTNotifications plug-in (local notifications): scheduled notifications are kept in a list and logged `[notification] ...`; nothing is shown.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile, int badgeNumber)
        {
            this.title = title; this.text = text; this.id = id; this.userData = userData; this.notificationProfile = notificationProfile; this.badgeNumber = badgeNumber;
        }
        public readonly string title;
        public readonly string text;
        public readonly int id;
        public readonly IDictionary<string, string> userData;
        public readonly string notificationProfile;
        public readonly int badgeNumber;
    }

    /// <summary>One scheduled notification as the stand-in keeps it.</summary>
    public class ScheduledNotification
    {
        public int id; public string title; public string text;
        public DateTime triggerAt; public int triggerInSeconds; public int repeatSeconds; public IDictionary<string, string> userData;
        public override string ToString() { return "#" + id + " in " + triggerInSeconds + "s" + (repeatSeconds > 0 ? " every " + repeatSeconds + "s" : "") + " \"" + title + "\" \"" + text + "\""; }
    }

    public class Manager
    {
        static Manager instance;
        readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        bool enabled = true;
        int badge;

        Manager() { }

        public static Manager Instance => instance ?? (instance = new Manager());
        internal static void ResetState() { instance = null; }

        public event Action<ReceivedNotification> OnNotificationClicked;
        /// <summary>
        /// Never raised in this stub.
        /// </summary>
        public event Action<IList<ReceivedNotification>> OnNotificationsReceived;

        /// <summary>What is scheduled now (read by tests).</summary>
        public IList<ScheduledNotification> ScheduledNotifications => scheduled.AsReadOnly();

        /// <summary>
        /// The arguments are ignored here and the result is always true.
        /// </summary>
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            ServiceLog.Write("notification", "initialized");
            return true;
        }

        /// <summary>
        /// notificationProfile and badgeNumber are ignored in this stub, as in the other scheduling
        /// overloads.
        /// </summary>
        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            Add(DateTime.UtcNow.AddSeconds(triggerInSeconds), 0, title, text, id, userData);
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            Add(triggerDateTime.ToUniversalTime(), 0, title, text, id, userData);
        }

        public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            Add(DateTime.UtcNow.AddSeconds(firstTriggerInSeconds), intervalSeconds, title, text, id, userData);
        }

        /// <summary>
        /// Only logged in this stub: nothing is shown, and the list of scheduled notifications does
        /// not change.
        /// </summary>
        public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            ServiceLog.Write("notification", "post #" + id + " \"" + title + "\" \"" + text + "\"");
        }

        void Add(DateTime at, int repeat, string title, string text, int id, IDictionary<string, string> userData)
        {
            scheduled.RemoveAll(s => s.id == id);
            var n = new ScheduledNotification { id = id, title = title, text = text, triggerAt = at, triggerInSeconds = (int)Math.Round((at - DateTime.UtcNow).TotalSeconds), repeatSeconds = repeat, userData = userData };
            scheduled.Add(n);
            ServiceLog.Write("notification", (enabled ? "scheduled " : "scheduled (notifications disabled) ") + n);
        }

        public void CancelNotification(int id) { if (scheduled.RemoveAll(s => s.id == id) > 0) ServiceLog.Write("notification", "cancelled #" + id); }
        public void CancelAllNotifications()
        {
            if (scheduled.Count > 0) ServiceLog.Write("notification", "cancelled all (" + scheduled.Count + ")");
            scheduled.Clear();
        }
        /// <summary>
        /// Hiding does nothing in this stub, since nothing is ever displayed.
        /// </summary>
        public void HideNotification(int id) { }
        public void HideAllNotifications() { }
        public bool NotificationsEnabled() { return enabled; }
        public void SetNotificationsEnabled(bool enabled) { this.enabled = enabled; }
        public void SetBadge(int badgeNumber) { badge = badgeNumber; }
        public int GetBadge() { return badge; }

        /// <summary>TEST ONLY: acts as if the player tapped scheduled notification `id`, as the device would report it.</summary>
        public void ClickNotificationForTest(int id)
        {
            var n = scheduled.FirstOrDefault(s => s.id == id);
            if (n != null) OnNotificationClicked?.Invoke(new ReceivedNotification(n.title, n.text, n.id, n.userData, null, -1));
        }
    }
}
