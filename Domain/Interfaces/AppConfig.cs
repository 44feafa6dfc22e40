using System;
using System.Linq;
using SelmeNex.Domain.Interfaces.Remote;
using System.Threading;

namespace SelmeNex.Domain.Interfaces
{
    class AppConfig : DeviceConfigBase, IStartupConfig, ICleanupOptions, IDeviceSettings, IMutableTestPackageInfo
    {
        /// <summary>
        /// Each new AppConfig draws a fresh DeviceId, so construction blocks for at least 100 ms
        /// (five seeds, each after a 20 ms sleep).
        /// </summary>
        public AppConfig()
        {
            DeviceId = GenerateDeviceId();
            DeviceName = Environment.MachineName;
        }

        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string StartUrl { get; set; }
        public string StartupPath { get; set; }
        public bool ShouldClean { get; set; }
        public bool ShouldCleanSafe { get; set; }

        static string GenerateDeviceId()
        {
            var size = 10;
            var chars = "ABCDEFGHJKMNOPQRSTUVWXYZ1234567890";
            DateTime start = DateTime.Now;
            string[] randomized = new string[size];
            var rand = new Random(GetRandomSeed(start.Ticks));

            // Five rounds of two use exactly the 10 slots; another round, or a smaller size, would
            // index -1 and throw.
            for (var i = 0; i < 2; i++)
            {
                randomized[--size] = chars.Substring(rand.Next(0, chars.Length), 1);
            }

            rand = new Random(GetRandomSeed(start.Ticks));

            for (var i = 0; i < 2; i++)
            {
                randomized[--size] = chars.Substring(rand.Next(0, chars.Length), 1);
            }

            rand = new Random(GetRandomSeed(start.Ticks));

            for (var i = 0; i < 2; i++)
            {
                randomized[--size] = chars.Substring(rand.Next(0, chars.Length), 1);
            }

            rand = new Random(GetRandomSeed(start.Ticks));

            for (var i = 0; i < 2; i++)
            {
                randomized[--size] = chars.Substring(rand.Next(0, chars.Length), 1);
            }

            rand = new Random(GetRandomSeed(start.Ticks));

            for (var i = 0; i < 2; i++)
            {
                randomized[--size] = chars.Substring(rand.Next(0, chars.Length), 1);
            }

            return string.Join(string.Empty, randomized);
        }

        private static int GetRandomSeed(long StartTicks)
        {
            int res = 0;
            // Sleeping here spaces the reseeds apart, so each round reads a later clock value.
            Thread.Sleep(20);
            res = DateTime.Now.Millisecond;
            Thread.Sleep(0);
            TimeSpan timespan = new TimeSpan(DateTime.Now.Ticks - StartTicks);
            int.TryParse(string.Format("{0:HHmmss}{1}", DateTime.Now, DateTime.Now.Millisecond * timespan.Ticks % 1000), out res);
            return res;
        }
    }
}
