// Stand-in for the Windows Runtime notification listener, which only Windows has.
namespace Windows.UI.Notifications
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Only Toast exists here, valued 0; Windows also defines Unknown as 0 and gives Toast 1.
    /// </summary>
    public enum NotificationKinds
    {
        Toast
    }

    public static class KnownNotificationBindings
    {
        public static string ToastGeneric { get; } = "ToastGeneric";
    }

    public class UserNotification
    {
        /// <summary>
        /// Windows offers no public constructor; there the listener alone makes these.
        /// </summary>
        public UserNotification(uint id, IEnumerable<string> lines)
        {
            Id = id;
            Notification = new Notification { Visual = new NotificationVisual(new NotificationBinding(lines)) };
        }

        public uint Id { get; }

        public Notification Notification { get; }
    }

    public class Notification
    {
        public NotificationVisual Visual { get; set; }
    }

    public class NotificationVisual
    {
        private readonly NotificationBinding toastGeneric;

        public NotificationVisual(NotificationBinding toastGeneric)
        {
            this.toastGeneric = toastGeneric;
        }

        public NotificationBinding GetBinding(string templateName)
        {
            return templateName == KnownNotificationBindings.ToastGeneric ? toastGeneric : null;
        }
    }

    public class NotificationBinding
    {
        private readonly List<AdaptiveNotificationText> texts;

        public NotificationBinding(IEnumerable<string> lines)
        {
            texts = lines.Select(l => new AdaptiveNotificationText { Text = l }).ToList();
        }

        // The first element is the title, the others the body's lines.
        public IReadOnlyList<AdaptiveNotificationText> GetTextElements()
        {
            return texts;
        }
    }

    public class AdaptiveNotificationText
    {
        public string Text { get; set; }
    }
}
