/*
 * Splits a connection string into case-insensitive key/value pairs, reading it one character at a
 * time. Text before '=' is the key and text up to ';' is the value, while a double-quoted value
 * may hold ';' and '=' literally. Later duplicates overwrite earlier ones, and callers read the
 * pairs through Keys, ContainsKey and the indexer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixvatro.Vivid 
{
    public class ConnectionStringParser
    {
        /// <summary>
        /// Keys compare under the current culture ignoring case, so "catalog" and "Catalog" are one
        /// entry.
        /// </summary>
        private readonly Dictionary<string, string> _dictProperties =
            new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        public ConnectionStringParser(string connectionString)
        {

            // A null string leaves the parser empty.
            if (connectionString == null) return;

            bool inQuotes = false;
            bool readingKey = true;
            string key = string.Empty;
            string value = string.Empty;

            foreach (char c in connectionString)
            {
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        inQuotes = false;

                        // The Extended Properties value is parsed as its own connection string and
                        // its pairs are merged in at the top level, replacing same-named keys:
                        // Extended Properties="A=1;B=2" adds keys A and B rather than an Extended
                        // Properties key.
                        if (string.Compare(key, "Extended Properties", true, CultureInfo.CurrentCulture) == 0)
                        {
                            // This violates the normal properties format of
                            // semicolon-delimited key-values. For compatibility
                            // we have to manually parse the Extended Properties
                            // as another connectionstring.
                            var extendedProperties = new ConnectionStringParser(value);
                            foreach (var extendedKey in extendedProperties._dictProperties.Keys)
                            {
                                _dictProperties[extendedKey] = extendedProperties._dictProperties[extendedKey];
                            }
                        }
                        else
                        {
                            _dictProperties[key] = value;
                        }
                        key = value = string.Empty;
                        readingKey = true;
                    }
                    else
                    {
                        // A quote opened while the key is still being read throws, so only values
                        // can be quoted.
                        if (readingKey)
                            throw new Exception("Didn't expect quotes around property name in connection string: " +
                                                connectionString);

                        value = value + c;
                    }
                }
                else if (c == '"')
                {
                    inQuotes = true;
                }
                else if (c == '=')
                {
                    // Only the first '=' splits key from value; later ones stay in the value, so
                    // "Password=a=b" stores "a=b".
                    if (!readingKey)
                    {
                        value = value + c;
                    }
                    else
                    {
                        readingKey = false;
                    }
                }
                else if (c == ';')
                {
                    // Keys and values are not trimmed: "A=1; B=2" stores the second key as " B",
                    // and "Foo;" stores Foo with an empty value.
                    if (!readingKey || key.Length > 0)
                        _dictProperties[key] = value;
                    key = value = string.Empty;
                    readingKey = true;
                }
                else
                {
                    if (readingKey)
                        key = key + c;
                    else
                        value = value + c;
                }
            }

            // A final pair is kept only if its '=' was seen and its key is not empty; a bare
            // trailing "Foo" is dropped.
            if (!readingKey && !string.IsNullOrEmpty(key)) // last key-value pair without a trailing semicolon:
                _dictProperties[key] = value;
        }

        public Dictionary<string, string>.KeyCollection Keys
        {
            get { return _dictProperties.Keys; }
        }

        public bool ContainsKey(string key)
        {
            return _dictProperties.ContainsKey(key);
        }

        public string this[string key]
        {
            get
            {
                // Missing keys return null rather than throwing.
                if (_dictProperties.ContainsKey(key))
                    return _dictProperties[key];
                else
                    return null;
            }
        }
    }
}
