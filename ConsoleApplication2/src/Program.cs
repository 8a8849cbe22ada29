/*
 * Polls Windows toast notifications through UserNotificationListener and sends each new one as a
 * UTF-8 UDP datagram to port 11000 on the loopback address, with a lone "$" keepalive between
 * them. MainAsync blocks a second instance, checks that the listener API is present and that the
 * user allows access, then loops: newnotice, a keepalive on every 16th pass, a 64 ms sleep and a
 * key check. newnotice and the timeout pass share a static id list and dictionary that record
 * which notifications were already sent and for how many polls each has stayed. Notifications kept
 * past the count are removed from the system.
 */
namespace ConsoleApplication2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using Windows.Foundation.Metadata;
    using Windows.UI.Notifications;
    using Windows.UI.Notifications.Management;

    class Program
    {
        private static UserNotificationListener listener;
        /// <summary>
        /// Ids already sent, so a notification that stays in the listener's list is sent only once.
        /// </summary>
        private static List<uint> notificationIds = new List<uint>();
        /// <summary>
        /// Number of polls each tracked id has stayed, which drives the removal in newnotice.
        /// </summary>
        private static Dictionary<uint, int> notificationIdsTimeout = new Dictionary<uint, int>();
        /// <summary>
        /// Unbound UDP socket used only for sending, created after access is granted.
        /// </summary>
        private static Socket s;
        private static UdpClient guard;

        static int Main(string[] args)
        {
            Console.WriteLine("UDP Notification Server v0.03 by velveza");
            Console.WriteLine("To exit to press Any key.");
            // Blocks on the async loop and passes its code out as the exit code: 0 after a key
            // press, -1 on any failed check.
            return MainAsync().Result;
        }

        static async System.Threading.Tasks.Task<int> MainAsync()
        {
            //二重起動防止
            try
            {
                // Binding port 11001 throws if another copy already holds it, so a second instance
                // prints the exception and exits with -1. The field keeps the socket from being
                // collected, which would free the port while this copy runs.
                guard = new UdpClient { ExclusiveAddressUse = true };
                guard.Client.Bind(new IPEndPoint(IPAddress.Any, 11001));//これは意図的にポートバインドし、プロセスの二重起動防止としてソケットを例外で落とさせている。
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
                return -1;
            }

            // The listener type is not present on every Windows version, and the code stops here
            // rather than failing at UserNotificationListener.Current.
            if(ApiInformation.IsTypePresent("Windows.UI.Notifications.Management.UserNotificationListener"))
            {
                Console.WriteLine("IsTypePresent: OK");
            }
            else
            {
                Console.WriteLine("IsTypePresent: NG");
                return -1;
            }
            listener = UserNotificationListener.Current;


            UserNotificationListenerAccessStatus accessStatus =
            await listener.RequestAccessAsync();

            Console.Write("accessStatus: ");
            Console.WriteLine(accessStatus);

            // Any status other than Allowed, including Denied and Unspecified, ends the program.
            if(accessStatus != UserNotificationListenerAccessStatus.Allowed)
            {
                //UWPのアプリを起動してOS側のポップアップを許可して下さい。
                Console.WriteLine("Access Denied");
                return -1;
            }
            else
            {
                Console.WriteLine("Access Granted");
            }

            s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            int keepalivecounter = 0;
            while (true)
            {
                try
                {
                    await newnotice();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }


                // The counter is tested before it is incremented, so the first keepalive goes out
                // on the 17th pass and later ones every 16 passes, roughly once a second with the
                // 64 ms sleep.
                if (keepalivecounter > 15)
                {
                    await keepalive();
                    keepalivecounter = 0;
                }
                keepalivecounter++;
                Thread.Sleep(64);
                // Checked once per pass, so exiting can wait up to one poll plus the sleep.
                if (Console.KeyAvailable)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// SendTo is synchronous, so the returned task is already complete.
        /// </summary>
        private static async System.Threading.Tasks.Task keepalive()
        {
            byte[] sendBytes = Encoding.UTF8.GetBytes("$");//keepalive
            IPEndPoint ep = new IPEndPoint(IPAddress.Loopback, 11000);
            s.SendTo(sendBytes, ep);
        }

        private static async System.Threading.Tasks.Task show(UserNotification u)
        {
            // Only ToastGeneric bindings are read, and a notification without one is tracked but
            // never sent.
            NotificationBinding notificationBinding = u.Notification.Visual.GetBinding(KnownNotificationBindings.ToastGeneric);
            if (notificationBinding != null)
            {
                var templateElements = notificationBinding.GetTextElements();
                var text = templateElements.FirstOrDefault()?.Text;//タイトル
                var subtext = String.Join("\n", templateElements.Skip(1).Select(t => t.Text));//本文

                Console.Write("Title:");
                Console.WriteLine(text);
                Console.Write("Body:");
                Console.WriteLine(subtext);

                // Any "$" in the text becomes a full-width "＄", so the only ASCII "$" in the
                // message is the separator; a title "A$B" with body "C" is sent as "A＄B$C".
                string title = (text ?? "").Replace("$", "＄");
                subtext = subtext.Replace("$", "＄");
                string message = title + "$" + subtext;

                byte[] sendBytes = Encoding.UTF8.GetBytes(message);
                IPEndPoint ep = new IPEndPoint(IPAddress.Loopback, 11000);
                s.SendTo(sendBytes, ep);
            }

        }

        private static async System.Threading.Tasks.Task newnotice()
        {
            IReadOnlyList<UserNotification> notificationList =
            await listener.GetNotificationsAsync(NotificationKinds.Toast);

            List<uint> newnotificationids = new List<uint>();
            foreach (UserNotification u in notificationList)
            {
                try
                {
                    // If show throws, the id is added to neither list, so the notification is
                    // tried again on the next poll.
                    if (!notificationIds.Contains(u.Id))
                    {
                        Console.WriteLine("------------- Add! : " + u.Id + "------------- ");
                        await show(u);
                        notificationIds.Add(u.Id);
                        notificationIdsTimeout.Add(u.Id, 0);
                    }
                    newnotificationids.Add(u.Id);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }

            // Ids to drop are gathered first, because removing from notificationIds while
            // enumerating it would throw.
            List<uint> notExistIds = new List<uint>();
            foreach (uint id in notificationIds)
            {
                try
                {
                    if (!newnotificationids.Contains(id))
                    {
                        Console.WriteLine("------------- Remove! : " + id + "------------- ");
                        notExistIds.Add(id);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }

            foreach (uint id in notExistIds)
            {
                try
                {
                    notificationIds.Remove(id);
                    notificationIdsTimeout.Remove(id);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
            // Iterating a copy of the keys lets the loop write the counts while going through
            // them.
            foreach (uint id in new List<uint>(notificationIdsTimeout.Keys))
            {
                try
                {
                    notificationIdsTimeout[id]++;
                    // With a 64 ms sleep per pass, 157 polls come to about 10 s plus the time each
                    // poll takes.
                    if (notificationIdsTimeout[id] > 156)//約10秒経過後に削除
                    {
                        Console.WriteLine("------------- Timeout : " + id + "------------- ");
                        // The count keeps rising, so this call repeats on each poll until the id
                        // is gone from the listener's list and the next poll stops tracking it.
                        listener.RemoveNotification(id);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }

    }
}
