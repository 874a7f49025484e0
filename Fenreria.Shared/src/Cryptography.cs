/*
 * Provides DES string encryption and decryption keyed by the first eight characters of a key
 * string, plus a licence scheme built on 32-bit hex codes. ComputeLicense reduces a model, serial
 * and company string to an 8-hex-digit key. LicensedFor XORs a hex licence code with that key,
 * checks the low-nibble check digit with LicenseWithCheckByte, and maps each remaining nibble
 * through xcode to an ApplicationTypes value. IsLicensed chains these steps through DeviceUserID.
 * GetDemoPeriod decodes a demo code with the same XOR step into a DemoPeriod, and ValidateDemoDate
 * turns that into a start/end month window checked against the current time.
 */
using EvsaLix.Application;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Fenreria.Shared
{
    public class Cryptography
    {
        /// <summary>
        /// Sixteen entries, one per possible nibble value, indexed by LicensedFor; a nibble that
        /// lands on 'x' or '?' makes the whole licence code invalid.
        /// </summary>
        private static readonly List<char> xcode = new List<char> { 'D', 'S', 'P', 'B', 'L', 'M', 's', 'x', 'x', 'x', 'x', 'x', 'N', 'W', '2', '?' };

        /// <summary>
        /// Base64-decodes the input, runs it through a DES decryptor with the shared fixed IV, and
        /// returns the UTF-8 text; the key is the UTF-8 bytes of the key's first 8 characters, so
        /// it must be 8 ASCII characters to give the 8-byte DES key. A short key, bad Base64, a
        /// wrong key or bad padding all throw inside the try and give string.Empty.
        /// </summary>
        public static string Decrypt(string stringToDecrypt, string sEncryptionKey)
        {
            byte[] key = new byte[0];
            // Must match the IV in Encrypt, or text encrypted there will not decrypt here.
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };
            byte[] inputByteArray = new byte[stringToDecrypt.Length];

            try
            {
                key = Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // Pushes the final padded block through the decryptor; without it the output
                // stream would lack the last block and padding would not be removed.
                cs.FlushFinalBlock();
                Encoding encoding = Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Mirror of Decrypt: UTF-8 encodes the text, DES-encrypts it with the same key derivation
        /// and IV, and returns Base64 so the result is text Decrypt accepts; any failure, such as a
        /// key shorter than 8 characters, yields string.Empty.
        /// </summary>
        public static string Encrypt(string stringToEncrypt, string sEncryptionKey)
        {
            byte[] key = new byte[0];
            byte[] IV = { 10, 20, 30, 40, 50, 60, 70, 80 };

            try
            {
                key = Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                byte[] inputByteArray;

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string ComputeLicense(string licenseString)
        {
            var md5 = System.Security.Cryptography.MD5.Create();

            // Now do the hashing
            var byteArrayString = new byte[licenseString.Length];

            for (int j = 0; j < licenseString.Length; j++)
            {
                // Casts each char straight to a byte, keeping only its low 8 bits, so this is not
                // a UTF-8 encoding and characters above 255 lose their high bits.
                byteArrayString[j] = (byte)licenseString[j];
            }

            var hash = md5.ComputeHash(byteArrayString);

            var hashString = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {
                // Two uppercase hex digits per byte, so the 16-byte MD5 hash gives a 32-character
                // string.
                hashString.Append(hash[i].ToString("X2"));   //Convert byte to hex string
            }

            // Select characters 1,2,3,5,8,13,21 to make the license number
            int[] fibs = { 0, 1 };

            var result = new StringBuilder();

            foreach (var t in Enumerable.Range(0, 7))
            {
                // The pair starts at {0,1} and shifts each pass, so the indices read are 1, 2, 3,
                // 5, 8, 13 and 21, all inside the 32-character string.
                result.Append(hashString.ToString()[fibs[0] + fibs[1]]);

                int temp = fibs[1];
                fibs[1] = fibs[0] + fibs[1];
                fibs[0] = temp;
            }

            // Adds the last hex digit (index 31), giving 8 hex characters that LicensedFor parses
            // as the XOR key.
            result.Append(hashString.ToString()[hashString.Length - 1]);

            return result.ToString();
        }

        /// <summary>
        /// Recomputes the check digit over nibbles 7 down to 1 and writes it into nibble 0. Odd
        /// positions are doubled, then values over 20 or 10 are folded: a nibble of 9 at position 1
        /// gives 18, folded to 1+8=9; a nibble of 12 at position 2 stays 12 and folds to 3. A value
        /// whose low nibble already holds the right digit comes back unchanged.
        /// </summary>
        public static uint LicenseWithCheckByte(uint license)
        {
            int checkByte = 0;
            for (int ii = 7; ii > 0; ii--)
            {
                int temp = (int)((int)(license & ((int)0xF << (ii * 4))) >> (ii * 4));
                if ((ii & 1) != 0)
                    temp *= 2;
                if (temp > 20)
                    temp = 2 + (temp - 20);
                else if (temp > 10)
                    temp = 1 + (temp - 10);
                checkByte += temp;
            }
            // Brings a positive sum into 1..10, so the written digit 10 - checkByte lies in 0..9;
            // a sum of 0 gives the digit 10.
            while (checkByte > 10)
                checkByte -= 10;

            // Keeps the upper 28 bits and replaces only the low nibble with the check digit.
            license = (uint)((license & 0xFFFFFFF0) + (10 - checkByte));
            return license;
        }

        /// <summary>
        /// Parses both hex strings as uint, XORs them to recover the pattern, rejects it if the
        /// check digit is wrong, then maps nibbles 7..1 through xcode into characters and those
        /// into a de-duplicated list of application types. Bad hex, overflow, a wrong check digit
        /// or an invalid nibble all give an empty list.
        /// </summary>
        public static List<ApplicationTypes> LicensedFor(string encryptionKey, string licenseCheck)
        {
            try
            {
                var license = Convert.ToUInt32(licenseCheck, 16);
                var id = Convert.ToUInt32(encryptionKey, 16);

                // XOR with the key undoes the XOR applied to the licence code, so only a code
                // paired with the key it was made for yields a valid pattern.
                var bpattern = license ^ id;
                if (bpattern != LicenseWithCheckByte(bpattern))
                    return new List<ApplicationTypes>();

                var xstring = new char[8] { '?', '?', '?', '?', '?', '?', '?', '?' }; // UNLICENSED

                // Nibble 0 is the check digit and is not mapped, so xstring[7] stays '?'.
                for (int ii = 7; ii > 0; ii--)
                {
                    int index = ((int)bpattern >> (ii * 4)) & 0x0F;
                    if (xcode[index] == 'x' || xcode[index] == '?')
                        return new List<ApplicationTypes>(); // Bogus license
                    xstring[7 - ii] = xcode[index];
                }

                var licenses = new List<ApplicationTypes>();

                // Characters with no case below, including the '?' left in the last slot, become
                // Unlicensed, so every non-empty result contains Unlicensed.
                foreach (var ch in xstring)
                {
                    var licenseType = ApplicationTypes.Unlicensed;
                    switch (ch)
                    {
                        case 'N': licenseType = ApplicationTypes.WaveFrontNT; break;
                        case 'S': licenseType = ApplicationTypes.BeamMaster; break;
                        case 'P': licenseType = ApplicationTypes.Propagator; break;
                        case 'L': licenseType = ApplicationTypes.WaveFront; break;
                        case 'W': licenseType = ApplicationTypes.BeamGage; break;
                        case '2': licenseType = ApplicationTypes.SCoP; break;
                        case 's': licenseType = ApplicationTypes.Stability; break;
                    }

                    // Repeated characters add their type only once; two nibbles mapping to 'S'
                    // yield a single entry.
                    if (!licenses.Contains(licenseType))
                        licenses.Add(licenseType);
                }

                return licenses;
            }
            catch
            {
                return new List<ApplicationTypes>();
            }
        }

        /// <summary>
        /// True only when the decoded list contains appType, so any decoding failure gives false.
        /// </summary>
        public static bool DeviceUserID(string encryptionKey, string licenseCheck, ApplicationTypes appType)
        {
            return LicensedFor(encryptionKey, licenseCheck).Contains(appType);
        }

        /// <summary>
        /// Concatenates the three strings without separators and hashes them into the XOR key; the
        /// supplied licenseKey is the code to decode, so the parameter roles are swapped when
        /// passed to DeviceUserID.
        /// </summary>
        public static bool IsLicensed(string licenseKey, string modelNumber, string serialNumber, string company, ApplicationTypes appType)
        {
            var actualLicenseKey = ComputeLicense(modelNumber + serialNumber + company);

            return DeviceUserID(actualLicenseKey, licenseKey, appType);
        }

        /// <summary>
        /// XORs the hex demo code with the key and, only when the top byte equals 0x64, turns the
        /// three lower bytes into month, year and duration characters. Bad hex, a wrong top byte,
        /// or bytes DemoPeriod rejects (its constructor throws, caught below) all give the default
        /// DemoPeriod with '0' in each field.
        /// </summary>
        public static DemoPeriod GetDemoPeriod(string encryptionKey, string demoString)
        {
            var ch = new char[8] { '?', '?', '?', '?', '?', '?', '?', '?' }; // UNLICENSED
            try
            {
                var demo = Convert.ToUInt32(demoString, 16);
                var id = Convert.ToUInt32(encryptionKey, 16);

                var bpattern = demo ^ id;

                if ((bpattern & 0xFF000000) == 0x64000000)
                {
                    ch[0] = 'D'; // Demo type
                    ch[1] = (char)((bpattern & 0x00FF0000) >> 16); // Month
                    ch[2] = (char)((bpattern & 0x0000FF00) >> 8); // Year
                    ch[3] = (char)((bpattern & 0x000000FF)); // Duration

                    return new DemoPeriod(ch[1], ch[2], ch[3]);
                }
            }
            catch
            { }

            return new DemoPeriod();
        }

        /// <summary>
        /// Decodes each character as '0'-'9' → 0..9 and 'A' upward → 10 upward. The month therefore
        /// runs '1'-'9', 'A'-'C'. The year is 2010 + digit for '0'-'9', and 2020 + offset from 'A'
        /// for letters. The duration is a count of months. The result is true when the current time
        /// falls in [start of start month, start of end month).
        /// </summary>
        public static bool ValidateDemoDate(Interfaces.RawDataSource.IDemoPeriod demoLicensePeriod, out System.DateTime endDate)
        {
            var demoMonth = demoLicensePeriod.Month;
            var demoYear = demoLicensePeriod.Year;
            var demoDuration = demoLicensePeriod.Duration;

            var startMonth = demoMonth - 'A' + 10;
            if (demoMonth < 'A')
                startMonth = demoMonth - '0';
            var startYear = 2020 + demoYear - 'A';
            if (demoYear < 'A')
                startYear = 2010 + demoYear - '0';
            if (startYear >= 0)
                try
                {
                    // A month of '0' or one past 'C' throws ArgumentOutOfRangeException, which is
                    // caught and gives false.
                    var startDate = new System.DateTime(startYear, startMonth, 1);

                    var duration = demoDuration - 'A' + 10;
                    if (demoDuration < 'A')
                        duration = demoDuration - '0';

                    // Worked case: start month 11, duration 3 gives 1 + (10+3) % 12 = 2, and since
                    // 11+3 > 12 the year advances by 13/12 = 1, so the end is 1 February of the
                    // next year; month 3 with duration 6 gives September of the same year.
                    var endMonth = 1 + ((startDate.Month - 1 + duration) % 12);

                    if (endMonth == 0)
                        endMonth = 12;

                    endDate = (startDate.Month + duration) > 12 ?
                                                                new System.DateTime(startDate.Year + (startDate.Month - 1 + duration) / 12,
                                                                                    endMonth, 1)
                                                                : new System.DateTime(startYear, endMonth, 1);
                    // Lower bound inclusive, upper exclusive; a duration of '0' makes the end
                    // equal the start, so the window is empty.
                    var timeIsValid = System.DateTime.Now >= startDate;
                    timeIsValid &= System.DateTime.Now < endDate;

                    return timeIsValid;
                }
                catch (ArgumentOutOfRangeException)
                {
                }

            // The out parameter must be assigned on every path; on failure it is set to the
            // current time.
            endDate = System.DateTime.Now;
            return false;
        }
    }
}
