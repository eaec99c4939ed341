using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace DALRORO.Profiler.Common {
    /// <summary>
    /// The AssemblyName class is currently unavailable in Silverlight, many functions 
    /// are unavailable and the Version class is not serializable. Due to these 
    /// limitations we have chosen to write our own AssemblyFullName class.
    /// </summary>
    public class AssemblyFullName {
        /// <summary>
        /// Gets the name portion out of the asssembly full name: Name, Version=Ver, etc..
        /// </summary>
        /// <value>The assembly name</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the version out of the assembly full name:
        /// Name, Version=Ver, ***, etc..
        /// </summary>
        /// <value>The assembly version</value>
        public Version Version { get; private set; }

        /// <summary>
        /// Gets the Culture value:
        /// Name, Version=Ver, Culture=***, etc..
        /// </summary>
        /// <value>The assembly Culture</value>
        public CultureInfo Culture { get; private set; }

        /// <summary>
        /// Gets the PublicKeyToken value
        /// Name, Version=Ver, Culture=Ver, PublicKeyToken=***
        /// </summary>
        public string PublicKeyToken { get; private set; }

        /// <summary>
        /// Parses an AssemblyFullName and extracts name, version, culture and the PublicKeyToken.
        /// </summary>
        /// <param name="fullname"></param>
        public AssemblyFullName(string fullname) {
            Match m = m_FullNameRx.Match(fullname);
            // All four parts must appear in this order. A bare name fails the match and gets an
            // empty name, version 0.0, invariant culture and a null token.
            if (!m.Success) {
                Name = "";
                Version = new Version(0, 0);
                Culture = CultureInfo.InvariantCulture;
                PublicKeyToken = null;
                return;
            }

            try {
                Name = m.Groups[1].Value;
            } catch {
                // Ignore
            }

            try {
                // A version text that Version cannot parse leaves Version null here, not 0.0 as in
                // the no-match case.
                Version = new Version(m.Groups[2].Value);
            } catch {
                // Ignore
            }

            try {
                // "neutral" maps to the invariant culture. A culture name that CultureInfo rejects
                // leaves Culture null.
                Culture = m.Groups[3].Value == "neutral"
                              ? CultureInfo.InvariantCulture
                              : new CultureInfo(m.Groups[3].Value);
            } catch {
                // Ignore
            }

            try {
                // The literal "null" becomes a null token. The group matches (.+), so any text
                // after the token stays in this value.
                PublicKeyToken = m.Groups[4].Value == "null" ? null : m.Groups[4].Value;
            } catch {
                // Ignore
            }
        }

        // Name, Version=n.n.n.n, Culture=neutral, PublicKeyToken=null.
        // Name, Version=n.n.n.n, Culture=ccc, PublicKeyToken=ppp.
        private static Regex m_FullNameRx =
            new Regex( @"([^,]+),\s*Version=([^,]+),\s*Culture=([^,]+),\s*PublicKeyToken=(.+)" );
    }
}
