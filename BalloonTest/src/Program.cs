/*
 * Shows one balloon notification from a temporary tray icon in a console program, blocks the main
 * thread so the balloon stays visible for about four seconds, then disposes the icon.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace BalloonTest
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Balloon Notification Test v0.01 by sample_author");

            //オブジェクト生成+プロパティ初期化
            NotifyIcon n = new NotifyIcon
            {
                Icon = SystemIcons.Information,
                BalloonTipText = "Congratulations! Balloon Notification Test has been Completed! Have a nice day!",
                BalloonTipTitle = "Balloon Notification Test",
                BalloonTipIcon = ToolTipIcon.Info,
                Visible = true
            };
            //タスクトレイに通知アイコン登録
            n.ShowBalloonTip(3000);

            //3秒待つ(ボタンが押されることがないので、見てる間は処理を停止しておく)
            Thread.Sleep(3000);
            Console.WriteLine("Done!");
            Thread.Sleep(1000);
            // Disposing the NotifyIcon takes the icon out of the notification area before the
            // process exits.
            n.Dispose();
        }
    }
}
