using System;
using System.IO;

namespace Common.XamarinForms.Platform
{
    public static class Extensions
    {
        /// <summary>
        /// Rounds to the nearest whole number, halves away from zero (127.5 gives 128). NaN gives 0
        /// and values beyond the range of int give its nearest end, so this never throws.
        /// </summary>
        public static int ToInt32Safe(this double value)
        {
            if (double.IsNaN(value))
            {
                return 0;
            }

            var rounded = Math.Round(value, MidpointRounding.AwayFromZero);
            if (rounded >= int.MaxValue)
            {
                return int.MaxValue;
            }

            if (rounded <= int.MinValue)
            {
                return int.MinValue;
            }

            return (int)rounded;
        }

        /// <summary>
        /// Reads the stream from its current position to its end; the stream stays open.
        /// </summary>
        public static byte[] ReadToEnd(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
