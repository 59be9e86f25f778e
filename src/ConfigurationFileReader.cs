/*
 * Reads a one-section key=value text file into a dictionary with lowercased keys. The dictionary
 * is handed out only for the section name found on the file's first line.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WelreNex.EET.Sender
{
    internal class ConfigurationFileReader
    {
        private readonly string m_fileName;
        private readonly Dictionary<string, string> m_configuration;
        private string m_sectionName;

        internal ConfigurationFileReader(string fileName)
        {
            m_configuration = new Dictionary<string, string>();
            m_fileName = fileName;
            ReadConfiguration();
        }

        public Dictionary<string, string> GetSectionConfiguration(string sectionName)
        {
            // The comparison is case-sensitive, so "eetsend" does not match "EETSend". A mismatch
            // gets a new empty dictionary, and a match gets the same shared instance on every
            // call.
            if (String.IsNullOrEmpty(sectionName) || !sectionName.Equals(m_sectionName))
            {
                return new Dictionary<string, string>();
            }
            return m_configuration;
        }

        private void ReadConfiguration()
        {
            // Everything is read at construction, and a missing file throws from the constructor.
            // The first line loses its first and last characters to give the section name, so
            // "[EETSend]" yields "EETSend".
            var lines = File.ReadAllLines(m_fileName);

            // does configuration file contain text
            if (lines.Length < 1) return;

            // read section name
            m_sectionName = lines[0].Remove(lines[0].Length - 1, 1).Remove(0, 1);

            // read configuration lines
            for (var i = 1; i < lines.Length; ++i)
            {
                var line = lines[i].Trim();
                if (String.IsNullOrEmpty(line)) continue;

                // Only the first '=' splits the line, so "A=b=c" gives key "a" and value "b=c".
                var sep = line.IndexOf('=');
                var name = line.Substring(0, sep);
                var value = line.Substring(sep + 1, line.Length - sep - 1);

                // Keys are lowercased so the SenderHelper getters, which lowercase too, ignore
                // case. A key repeated in the file makes Add throw.
                m_configuration.Add(name.ToLowerInvariant(), value);
            }
        }
    }
}
