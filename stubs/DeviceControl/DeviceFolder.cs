// Plays the hardware's side of the device stand-ins (stubs/BiosIntf, stubs/CollaborationTouchpad,
// stubs/MaxxAudio, stubs/IntelConnect) from outside the process that loads them, the one way for
// all of them: each device reads the lines written to its own file in the devices folder
// ($TORRITIX_DEVICES, else <temp>/TorritixDevices) and carries them out in order, changing its
// state and raising its events as the device would. For example:
//   echo "set CameraPrivacy Enabled" >> /tmp/TorritixDevices/Bios
// Each line carried out is written, with its outcome, to <device>.log in the same folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DeviceControl
{
    public static class DeviceFolder
    {
        private static readonly TimeSpan Period = TimeSpan.FromMilliseconds(250);
        private static readonly List<Timer> _Timers = new List<Timer>();

        /// <summary>
        /// The devices folder, read anew on each use.
        /// </summary>
        public static string Path
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("TORRITIX_DEVICES");
                return string.IsNullOrEmpty(folder) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TorritixDevices") : folder;
            }
        }

        /// <summary>
        /// Carries out the device's lines: those written before this call at once, later ones within
        /// a quarter of a second. A line is a command and its arguments, separated by blanks; the
        /// command throws for a line it cannot carry out.
        /// </summary>
        public static void Watch(string device, Action<string, string[]> command)
        {
            var sync = new object();
            TimerCallback take = _ =>
            {
                if (Monitor.TryEnter(sync))
                {
                    try
                    {
                        Take(device, command);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        // The folder went away or is not ours: the next look tries again.
                    }
                    finally
                    {
                        Monitor.Exit(sync);
                    }
                }
            };
            take(null);
            lock (_Timers)
            {
                _Timers.Add(new Timer(take, null, Period, Period));
            }
        }

        /// <summary>
        /// The file is taken away before it is read, so that lines written meanwhile go to a new one.
        /// </summary>
        private static void Take(string device, Action<string, string[]> command)
        {
            string file = System.IO.Path.Combine(Path, device);
            string taken = file + ".taken";
            if (!File.Exists(file))
            {
                return;
            }

            File.Delete(taken);
            File.Move(file, taken);
            string[] lines = File.ReadAllLines(taken);
            File.Delete(taken);

            foreach (string line in lines)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                string outcome = "ok";
                try
                {
                    command(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
                }
                catch (Exception e)
                {
                    outcome = e.Message;
                }

                File.AppendAllText(file + ".log", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {line.Trim()}: {outcome}{Environment.NewLine}");
            }
        }

        /// <summary>
        /// The exception for a line the device does not know.
        /// </summary>
        public static Exception Unknown(string command) => new ArgumentException("unknown command '" + command + "'");
    }
}
