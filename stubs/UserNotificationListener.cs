// Stand-in for the Windows Runtime notification listener, which only Windows has.
// The notification centre is the folder named by NOTIFICATION_DIR: one toast a file,
// the file's first line its title and the other lines its body.
namespace Windows.UI.Notifications.Management
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Windows.UI.Notifications;

    public enum UserNotificationListenerAccessStatus
    {
        Allowed,
        Denied
    }

    public class UserNotificationListener
    {
        public static UserNotificationListener Current { get; } = new UserNotificationListener();

        private readonly string folder = Environment.GetEnvironmentVariable("NOTIFICATION_DIR");
        private readonly Dictionary<string, uint> ids = new Dictionary<string, uint>();
        private uint lastId;

        public Task<UserNotificationListenerAccessStatus> RequestAccessAsync()
        {
            return Task.FromResult(Directory.Exists(folder)
                ? UserNotificationListenerAccessStatus.Allowed
                : UserNotificationListenerAccessStatus.Denied);
        }

        public Task<IReadOnlyList<UserNotification>> GetNotificationsAsync(NotificationKinds kinds)
        {
            string[] files = Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            // A file keeps its id while it exists; one that is gone frees its entry.
            foreach (string gone in ids.Keys.Except(files).ToList())
            {
                ids.Remove(gone);
            }
            List<UserNotification> list = new List<UserNotification>();
            foreach (string file in files)
            {
                if (!ids.ContainsKey(file))
                {
                    ids.Add(file, ++lastId);
                }
                list.Add(new UserNotification(ids[file], File.ReadAllLines(file)));
            }
            return Task.FromResult<IReadOnlyList<UserNotification>>(list);
        }

        public void RemoveNotification(uint notificationId)
        {
            foreach (KeyValuePair<string, uint> entry in ids.Where(e => e.Value == notificationId).ToList())
            {
                File.Delete(entry.Key);
                ids.Remove(entry.Key);
            }
        }
    }
}
