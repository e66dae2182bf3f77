using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Utility
{
    public static class VideoUtility
    {
        /// <summary>
        /// Opens the video, saves its frame at seconds + milliseconds as the jpg file and returns
        /// the video's length in whole seconds; 0 when the file can't be played. Runs on the UI
        /// thread, which it pumps while the video opens.
        /// </summary>
        public static int RenderMedia(string fileName, int seconds, int milliseconds, string jpgFile)
        {
            MediaPlayer player = new MediaPlayer();
            player.ScrubbingEnabled = true;
            player.IsMuted = true;
            try
            {
                player.MediaOpened += (sender, e) => Wait(null);
                player.MediaFailed += (sender, e) => Wait(null);
                player.Open(new Uri(fileName));
                Wait(TimeSpan.FromSeconds(10));
                if (!player.NaturalDuration.HasTimeSpan || player.NaturalVideoWidth == 0)
                {
                    return 0;
                }

                player.Pause();
                player.Position = new TimeSpan(0, 0, 0, seconds, milliseconds);
                // Gives the player time to decode the frame at the new position.
                Wait(TimeSpan.FromMilliseconds(500));

                int width = player.NaturalVideoWidth;
                int height = player.NaturalVideoHeight;
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.DrawVideo(player, new Rect(0, 0, width, height));
                }
                RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);

                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                Directory.CreateDirectory(Path.GetDirectoryName(jpgFile));
                using (FileStream stream = File.Create(jpgFile))
                {
                    encoder.Save(stream);
                }
                return (int)player.NaturalDuration.TimeSpan.TotalSeconds;
            }
            finally
            {
                player.Close();
            }
        }

        private static DispatcherFrame c_frame;

        /// <summary>
        /// With a time, pumps the dispatcher until that time passes or Wait(null) is called from
        /// an event; Wait(null) ends the current pumping.
        /// </summary>
        private static void Wait(TimeSpan? time)
        {
            if (time == null)
            {
                if (c_frame != null) c_frame.Continue = false;
                return;
            }
            DispatcherFrame frame = new DispatcherFrame();
            c_frame = frame;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = time.Value;
            timer.Tick += (sender, e) => frame.Continue = false;
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
            c_frame = null;
        }
    }
}
