using System;
using System.IO;
using System.Reflection;

namespace BelroFen.Common.Common
{
    public static class BuildHelper
    {
        /// Reads the link time that the compiler wrote into this assembly's PE header: the COFF
        /// header's TimeDateStamp, 8 bytes past the PE signature that the DOS header's e_lfanew
        /// (offset 60) points at.
        public static DateTime RetrieveLinkerTimestamp()
        {
            var header = new byte[2048];
            using (var stream = File.OpenRead(Assembly.GetExecutingAssembly().Location))
            {
                stream.Read(header, 0, header.Length);
            }
            int peOffset = BitConverter.ToInt32(header, 60);
            int secondsSince1970 = BitConverter.ToInt32(header, peOffset + 8);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970).ToLocalTime();
        }
    }
}
