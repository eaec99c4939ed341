namespace DALRORO.Profiler.RemoteControl
{
  /// <summary>
  /// This class provides a factory method for 
  /// obtaining an instance of an implementation class 
  /// for bridging remote control (if the current platform 
  /// supports it).
  /// </summary>
  public static class RemoteControlPolicy
  {
    /// <summary>
    /// FACTORY METHOD.
    /// </summary>
    /// <returns>An implementation instance.</returns>
    internal static IRemoteControl CreateRemoteControl()
    {
        // Always returns the Compact Framework implementation.
        return new RemoteControlNetCF();
    }
  }
}
