using System;
using MELSALIO.DataAcquisition.Udf.Plugins;


namespace MELSALIO.DataAcquisition.DeviceDrivers.AltivarProcess
{
    internal static class Utilities
    {
        /// <summary>
        /// Decodes the packed date/time words that TagProcessorClock writes. Date 12399 decodes to
        /// 2024-03-15, and time 3373 to 13:45. Seconds are always 0.
        /// </summary>
        public static Timestamp GetTimestamp(TimesyncInfo timeSyncInfo, short blockDate, short blockTime)
        {
            var day = blockDate & 31;               // day of month (0+5)
            var month = (blockDate >> 5) & 15;      // month of year (5+4)
			// ReSharper disable once CommentTypo
            var year = ((blockDate >> 9) & 127) + 2000; // year-2000 (9+7)

            var hour = (blockTime >> 8) & 255;      // hour of day (8+8)
            var min = blockTime & 255;              // minutes (0+8)
            // Minute 60 carries into the hour, and hour 24 carries into the day. The day never
            // carries into the month.
            if (min == 60)
            {
                min = 0;
                hour++;
            }
            if (hour == 24)
            {
                hour = 0;
                day++;
            }

            return new Timestamp(timeSyncInfo, year, month, day, hour, min, 0, 0);
        }
        
		/// <summary>
        /// Check the timestamp provided for bad quality
        /// </summary>
        /// <param name="timestamp">Timestamp</param>
        /// <returns></returns>
        internal static bool IsTimestampBad(Timestamp timestamp)
        {
            // A null quality counts as not bad.
            return timestamp.Quality != null && timestamp.Quality.Certainty == Certainty.Bad;
        }

        /// <summary>
	    /// Checks the bits of the register block are all high
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        internal static bool checkAllBitHigh(short[] block)
        {
            bool allBitHigh = true;
            for (int i = 0; i < block.Length; i++)
            {
                // 0xFFFF as a short is -1. An empty block returns true.
                if (block[i] != unchecked((short)0xFFFF))
                {
                    allBitHigh = false;
                    break;
                }
            }
            return allBitHigh;
        }

        /// <summary>
        /// Checks if all the bytes are zeroes
        /// </summary>
        /// <param name="block"></param>
        /// <returns></returns>
        internal static bool checkAllZeroes(short[] block)
        {
            // An empty block returns true.
            bool allZeroes = true;
            for (int i = 0; i < block.Length; i++)
            {
                if (block[i] != 0)
                {
                    allZeroes = false;
                    break;
                }
            }
            return allZeroes;
        }

        /// <summary>
        /// Makes a valid kWh reading from the bytes provided after some validations.
        /// </summary>
        /// <param name="reg1"></param>
        /// <param name="reg2"></param>
        /// <param name="reg3"></param>
        /// <param name="reg4"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        internal static bool getSigned64(Int16 reg1, Int16 reg2, Int16 reg3, Int16 reg4, out double res)
        {
            // Base-1000 groups, lowest first: 500, 2, 0, 0 give 2500. Each group is a signed
            // 16-bit value.
            res = reg1 + 1000 * reg2 + 1000000 * reg3 + 1000000000 * (double)reg4;

            // Both bounds are inclusive.
            if (res <= 10000000000000000 && res >= -10000000000000000)
            {
                return true;
            }
            return false;
        }
    }
}
