using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DALRORO.Profiler.Common
{
  /// <summary>
  /// Decomposes an assembly's full name into Name, Version, Culture and PublicKeyToken
  /// </summary>
  public class AssemblyFullName
  {
    /// <summary>
    /// Groups 1 to 3 stop at the next comma, and group 4 takes the rest of the string, including
    /// any further fields.
    /// </summary>
    private static readonly Regex m_FullNameRx = new Regex(@"([^,]+),\s*Version=([^,]+),\s*Culture=([^,]+),\s*PublicKeyToken=(.+)");

    public string Name { get; private set; }
    public Version Version { get; private set; }
    public CultureInfo Culture { get; private set; }
    public string PublicKeyToken { get; private set; }

    public AssemblyFullName(string fullname)
    {
      Match fullnameMatch = m_FullNameRx.Match(fullname);
      if (!fullnameMatch.Success)
      {
        Name = "";
        Version = new Version(0, 0);
        Culture = CultureInfo.InvariantCulture;
        PublicKeyToken = null;
        return;
      }
      try
      {
        Name = fullnameMatch.Groups[1].Value;
      }
      catch{}
      try
      {
        // If the version or culture text cannot be parsed, the exception is swallowed and that
        // property stays null.
        Version = new Version(fullnameMatch.Groups[2].Value);
      }
      catch{}
      try
      {
        Culture = fullnameMatch.Groups[3].Value == "neutral" ? CultureInfo.InvariantCulture : new CultureInfo(fullnameMatch.Groups[3].Value);
      }
      catch {}
      try
      {
        PublicKeyToken = fullnameMatch.Groups[4].Value == "null" ? null : fullnameMatch.Groups[4].Value;
      }
      catch{}
    }
  }
}
