/*
 * A licence key stored on this machine, in the registry or in a file, and checked with the
 * vendor's public key (an RSA key in XML form, read from the stream the caller gives). The stored
 * text is "payload.signature", both in Base64; the payload lists "Name=value" pairs separated by
 * ';': Editions (comma-separated), Expires (yyyy-MM-dd), Trial and Disabled. A key that is
 * missing, cannot be read, has a bad signature, has expired or is disabled is not active, and a
 * key the licence server refuses when PhoneHome reports to it stops being active. Disable marks a
 * key disabled, as the user's choice to disable the product does. No key is made here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Ixvatro.Utility.LicenseKeys
{
    /// <summary>
    /// A stored licence key and the result of checking it.
    /// </summary>
    public class LicenseKey
    {
        private readonly string _publicKeyXml;
        private readonly LicenseKeyStorageMode _storageMode;
        private readonly string _location;
        private string _licenseKeyText;
        private Dictionary<string, string> _payload;
        private bool _refusedByServer;
        private bool _disabledByUser;

        /// <summary>
        /// Reads the key stored at location (HIVE\key\path\@valueName for the registry, a file
        /// path for a file) and checks it with the public key read from publicKeyStream. A null
        /// stream leaves every key unverifiable.
        /// </summary>
        /// <exception cref="ArgumentException">The location is empty or names no known hive</exception>
        public LicenseKey(Stream publicKeyStream, LicenseKeyStorageMode storageMode, string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                throw new ArgumentException("A storage location is required.", "location");
            }

            if (publicKeyStream != null)
            {
                using (var reader = new StreamReader(publicKeyStream))
                {
                    _publicKeyXml = reader.ReadToEnd();
                }
            }

            _storageMode = storageMode;
            _location = location;
            if (storageMode == LicenseKeyStorageMode.Registry)
            {
                string hive, keyPath, valueName;
                SplitRegistryLocation(location, out hive, out keyPath, out valueName);
            }

            _licenseKeyText = ReadStoredKey();
            _payload = Verify(_licenseKeyText);
        }

        /// <summary>
        /// The stored key text, or null. Setting it stores the new key and checks it again.
        /// </summary>
        public string LicenseKeyText
        {
            get { return _licenseKeyText; }
            set
            {
                _licenseKeyText = value == null ? null : value.Trim();
                WriteStoredKey(_licenseKeyText);
                _payload = Verify(_licenseKeyText);
                _refusedByServer = false;
            }
        }

        /// <summary>
        /// True for a verified key that has not expired, is not disabled and was not refused by
        /// the licence server.
        /// </summary>
        public bool IsLicenseActive
        {
            get { return _payload != null && !IsDisabled && !IsExpired && !_refusedByServer; }
        }

        /// <summary>
        /// True for a verified trial key.
        /// </summary>
        public bool IsTrialLicense
        {
            get { return ReadFlag("Trial"); }
        }

        /// <summary>
        /// True for a verified key marked disabled, or a key the user disabled.
        /// </summary>
        public bool IsDisabled
        {
            get { return _disabledByUser || ReadFlag("Disabled"); }
        }

        /// <summary>
        /// Whole days left before the key expires, 0 once expired or for an unverified key;
        /// int.MaxValue for a verified key without an end date.
        /// </summary>
        public int RemainingUsageDays
        {
            get
            {
                if (_payload == null)
                {
                    return 0;
                }

                DateTime? expires = Expires;
                return expires == null ? int.MaxValue : Math.Max(0, (int)(expires.Value - DateTime.UtcNow.Date).TotalDays);
            }
        }

        /// <summary>
        /// Reports the key to the licence server at notifyUri; a key the server refuses is no
        /// longer active.
        /// </summary>
        public void PhoneHome(string notifyUri)
        {
            if (!LicenseServer.Confirm(notifyUri, _licenseKeyText))
            {
                _refusedByServer = true;
            }
        }

        /// <summary>
        /// Marks the key disabled, as the user asked; it is no longer active.
        /// </summary>
        public void Disable()
        {
            _disabledByUser = true;
        }

        private bool IsExpired
        {
            get
            {
                DateTime? expires = Expires;
                return expires != null && expires.Value < DateTime.UtcNow.Date;
            }
        }

        private DateTime? Expires
        {
            get
            {
                string text;
                DateTime date;
                if (_payload != null && _payload.TryGetValue("Expires", out text) &&
                    DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
                {
                    return date;
                }

                return _payload != null && _payload.ContainsKey("Expires") ? DateTime.MinValue : (DateTime?)null;
            }
        }

        private bool ReadFlag(string name)
        {
            string text;
            bool flag;
            return _payload != null && _payload.TryGetValue(name, out text) && bool.TryParse(text, out flag) && flag;
        }

        /// <summary>
        /// The payload pairs of a key whose signature the public key confirms, else null.
        /// </summary>
        private Dictionary<string, string> Verify(string keyText)
        {
            if (string.IsNullOrEmpty(keyText) || string.IsNullOrEmpty(_publicKeyXml))
            {
                return null;
            }

            string[] parts = keyText.Split('.');
            if (parts.Length != 2)
            {
                return null;
            }

            try
            {
                byte[] payload = Convert.FromBase64String(parts[0]);
                byte[] signature = Convert.FromBase64String(parts[1]);
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(_publicKeyXml);
                    if (!rsa.VerifyData(payload, "SHA256", signature))
                    {
                        return null;
                    }
                }

                var pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string pair in Encoding.UTF8.GetString(payload).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int separator = pair.IndexOf('=');
                    if (separator > 0)
                    {
                        pairs[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1).Trim();
                    }
                }

                return pairs;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        private string ReadStoredKey()
        {
            if (_storageMode == LicenseKeyStorageMode.File)
            {
                return File.Exists(_location) ? File.ReadAllText(_location).Trim() : null;
            }

            string hive, keyPath, valueName;
            SplitRegistryLocation(_location, out hive, out keyPath, out valueName);
            using (RegistryKey key = OpenHive(hive).OpenSubKey(keyPath))
            {
                var value = key == null ? null : key.GetValue(valueName) as string;
                return value == null ? null : value.Trim();
            }
        }

        private void WriteStoredKey(string keyText)
        {
            if (_storageMode == LicenseKeyStorageMode.File)
            {
                File.WriteAllText(_location, keyText ?? string.Empty);
                return;
            }

            string hive, keyPath, valueName;
            SplitRegistryLocation(_location, out hive, out keyPath, out valueName);
            using (RegistryKey key = OpenHive(hive).CreateSubKey(keyPath))
            {
                key.SetValue(valueName, keyText ?? string.Empty);
            }
        }

        /// <summary>
        /// Splits HIVE\key\path\@valueName; the value name may also be given without '@'.
        /// </summary>
        private static void SplitRegistryLocation(string location, out string hive, out string keyPath, out string valueName)
        {
            int firstSeparator = location.IndexOf('\\');
            int lastSeparator = location.LastIndexOf('\\');
            if (firstSeparator <= 0 || lastSeparator <= firstSeparator)
            {
                throw new ArgumentException("A registry location must read HIVE\\key\\@value.", "location");
            }

            hive = location.Substring(0, firstSeparator);
            keyPath = location.Substring(firstSeparator + 1, lastSeparator - firstSeparator - 1);
            valueName = location.Substring(lastSeparator + 1).TrimStart('@');
            OpenHive(hive);
        }

        private static RegistryKey OpenHive(string hive)
        {
            switch (hive.ToUpperInvariant())
            {
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    return Registry.CurrentUser;
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    return Registry.LocalMachine;
                default:
                    throw new ArgumentException("Unknown registry hive: " + hive, "location");
            }
        }
    }
}
