/*
 * Decodes a features string into a version, an expiry date and a trial flag, and checks it against
 * a name. The constructor parses once and keeps the outcome; IsValid and the expiry properties
 * recompute from the parsed fields and the date on every read. Characters 8–10 must equal Checksum
 * of the name, a three-character code built from a hash of its upper-cased form. Any parse failure
 * falls back to an expired trial instead of throwing.
 */
using System;
using System.Globalization;
using BitFactory.Logging;
using BelroFen.Common.Common;

namespace BelroFen.Common.Licencing
{
    public class ProductFeatures
    {
        public int Version;
        public DateTime ExpiryDate;
        public bool Trial;
        public string Name;

        readonly bool isValid;
        public ProductFeatures(string name, string features)
        {
            isValid = ParseFeatures(name, features);
        }

        public virtual bool IsValid
        {
            get
            {
                if (isValid && !TrialExpired && !MaintenanceExpired && !InvalidName)
                    return true;
                return false;
            }
        }

        public bool TrialExpired
        {
            get { return (Trial && DateTime.Today >= ExpiryDate); }
        }

        public virtual bool MaintenanceExpired
        {
            // Versions above 2 count as expired, so a leading digit of 3 or more is never valid.
            get { return Version > 2; }
        }

        public bool InvalidName
        {
            get { return Name == null; }
        }

        public virtual bool MaintExpiringSoon
        {
            get
            {
                if (MaintenanceExpired) return false;
                // Measured from the build's linker timestamp, not from today; an expiry before the
                // build gives a negative count, which also returns true.
                return (ExpiryDate - BuildHelper.RetrieveLinkerTimestamp()).Days < 30;
            }
        }

        bool ParseFeatures(string name, string features)
        {
            try
            {
                ConfigLogger.Instance.LogDebug("Name: " + name);
                Version = int.Parse(features.Substring(0, 1));
                ConfigLogger.Instance.LogDebug("Version: " + Version);
                // Characters 1 and 2 are hex digits, and character 3 is a char code minus 32:
                // "2A3%" gives version 2, year 2010+10=2020, month 3 and day 37-32=5. An
                // impossible date throws into the catch.
                ExpiryDate = new DateTime(
                    2010 + (int.Parse(features.Substring(1, 1), NumberStyles.HexNumber)),
                    int.Parse(features.Substring(2, 1), NumberStyles.HexNumber),
                    Convert.ToInt32(Convert.ToChar(features.Substring(3, 1))) - 32
                );
                ConfigLogger.Instance.LogDebug("ExpiryDate: " + ExpiryDate);
                // Only a char whose code minus 32 is 1, namely '!', clears the trial flag.
                Trial = (Convert.ToInt32(Convert.ToChar(features.Substring(4, 1))) - 32 == 1) ? false : true;
                ConfigLogger.Instance.LogDebug("Trial: " + Trial);
                string checksum = features.Substring(8, 3);
                ConfigLogger.Instance.LogDebug("Checksum Name: " + Checksum(name));
                ConfigLogger.Instance.LogDebug("Checksum: " + checksum);
                // A mismatch nulls Name, which makes InvalidName true; a string shorter than 11
                // characters has already thrown at the Substring above.
                Name = (Checksum(name) != features.Substring(8, 3)) ? null : name;
                ConfigLogger.Instance.LogDebug("Name: " + Name);
                return true;
            }
            catch (Exception ex)
            {
                ConfigLogger.Instance.LogDebug("Exception parsing features", ex);
                Trial = true;
                Name = "Trial";
                ExpiryDate = DateTime.Today;
                Version = 0;
                return false;
            }
        }

        /// Convert a string to a 3 digit checksum (uppercase)
        public static string Checksum(string input)
        {
            int a = input == null ? 0 : HashString(input.ToUpperInvariant());
            // The remainder keeps the hash's sign, so Abs folds it into 0–999: -12345 gives 345,
            // and 7 is padded to "7  ".
            a = Math.Abs(a % 1000);
            return a.ToString(CultureInfo.InvariantCulture).PadRight(3);
        }

        private static int HashString(string szStr)
        {
            int iPos;
            int i;

            i = 5381;

            int c = 0;
            for (iPos = 0; iPos < szStr.Length; iPos++)
            {
                c = szStr.ToUpperInvariant()[iPos];
                ConfigLogger.Instance.LogDebug(c);

                // Multiplies by 33 through a shift and an add, then XORs in the character code.
                i = ((i << 5) + i) ^ c;
                ConfigLogger.Instance.LogDebug(i);

            }
            return i;
        }
        public static char RemapInternationalCharToAscii(char c)
        {
            string s = c.ToString().ToLowerInvariant();
            // The grouped strings are matched against the lower-cased char, so either case maps to
            // an upper-case ASCII letter; the single-char checks below compare c itself, and
            // anything unmatched is returned unchanged.
            if ("àåáâäãåą".Contains(s)) return 'A';
            else if ("èéêëę".Contains(s)) return 'E';
            else if ("ìíîïı".Contains(s)) return 'I';
            else if ("òóôõöøőð".Contains(s)) return 'O';
            else if ("ùúûüŭů".Contains(s)) return 'U';
            else if ("çćčĉ".Contains(s)) return 'C';
            else if ("żźž".Contains(s)) return 'Z';
            else if ("śşšŝ".Contains(s)) return 'S';
            else if ("ñń".Contains(s)) return 'N';
            else if ("ýÿ".Contains(s)) return 'Y';
            else if ("ğĝ".Contains(s)) return 'G';
            else if (c == 'ř') return 'R';
            else if (c == 'ł') return 'L';
            else if (c == 'đ') return 'D';
            else if (c == 'ĥ') return 'H';
            else if (c == 'ĵ') return 'J';

            else return c;
        }

    }
}
