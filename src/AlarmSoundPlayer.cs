/*
 * Plays alarm tones through the Windows kernel32 Beep call. A preview plays one pattern on a
 * thread-pool thread, while an alarm repeats its pattern on one background thread until stopped.
 * Both entry points call Stop first, so any new sound ends the running loop. The shared _stop flag
 * and the _loopThread reference together decide when a loop exits. Each pattern is a fixed run of
 * blocking Beep calls and sleeps.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace NoteAlarm2000
{
    public static class AlarmSoundPlayer
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Beep(uint dwFreq, uint dwDuration);

        /// <summary>
        /// The loop compares itself with this field, so replacing it or setting it to null also
        /// ends an older loop.
        /// </summary>
        private static Thread _loopThread;
        /// <summary>
        /// Volatile so a write from the calling thread is seen by the loop thread on its next
        /// check.
        /// </summary>
        private static volatile bool _stop;

        public static void Preview(string sound)
        {
            Stop();
            // A preview is not tracked, so Stop cannot cut it short; it always plays one full
            // pattern.
            ThreadPool.QueueUserWorkItem(delegate { Play(sound); });
        }

        public static void StartLoop(string sound)
        {
            Stop();
            _stop = false;
            _loopThread = new Thread(delegate()
            {
                // A loop that a newer StartLoop replaced ends too, though the flag was cleared again.
                while (!_stop && _loopThread == Thread.CurrentThread)
                {
                    Play(sound);
                    // The 1.5 s gap is skipped when a stop arrives mid-pattern, so the loop exits
                    // as soon as that pattern ends.
                    if (!_stop) Thread.Sleep(1500);
                }
            });
            _loopThread.IsBackground = true;
            _loopThread.Start();
        }

        public static void Stop()
        {
            _stop = true;
            if (_loopThread != null && _loopThread.IsAlive)
            {
                // Waits at most 500 ms; a pattern longer than that may keep sounding briefly after
                // Stop returns, but the thread ends at the next check of the flag and the thread.
                _loopThread.Join(500);
                _loopThread = null;
            }
        }

        private static void Play(string sound)
        {
            try
            {
                // A null or unknown name falls to the three-beep default, and the catch swallows
                // any exception so the loop or pool thread keeps running.
                switch (sound)
                {
                    case "chime":  PlayChime();  break;
                    case "pulse":  PlayPulse();  break;
                    case "digital": PlayDigital(); break;
                    case "gentle": PlayGentle(); break;
                    default:       PlayBeep();   break;
                }
            }
            catch { }
        }

        private static void PlayBeep()
        {
            Beep(880, 200);
            Thread.Sleep(80);
            Beep(880, 200);
            Thread.Sleep(80);
            Beep(880, 200);
        }

        private static void PlayChime()
        {
            // Four notes of 180 ms plus 20 ms gaps take about 800 ms, longer than the 500 ms that
            // Stop waits.
            int[] notes = { 523, 659, 784, 1047 };
            foreach (var f in notes)
            {
                Beep((uint)f, 180);
                Thread.Sleep(20);
            }
        }

        private static void PlayPulse()
        {
            // Six rounds of 100 ms tone and 80 ms pause take about 1080 ms.
            for (int i = 0; i < 6; i++)
            {
                Beep(660, 100);
                Thread.Sleep(80);
            }
        }

        private static void PlayDigital()
        {
            Beep(400, 150);
            Beep(800, 150);
            Beep(400, 150);
            Thread.Sleep(100);
            Beep(400, 150);
            Beep(800, 150);
        }

        private static void PlayGentle()
        {
            int[] notes = { 330, 392, 494, 392, 330 };
            foreach (var f in notes)
            {
                Beep((uint)f, 220);
                Thread.Sleep(30);
            }
        }
    }
}
