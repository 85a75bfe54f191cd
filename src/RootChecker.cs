using System.IO;
using System.Linq;

/// <summary>Tells a rooted Android device by a su binary at one of its usual places.</summary>
public static class RootChecker {
  private static readonly string[] _suPaths = {
    "/system/bin/su", "/system/xbin/su", "/sbin/su", "/system/sd/xbin/su", "/system/bin/failsafe/su",
    "/data/local/su", "/data/local/bin/su", "/data/local/xbin/su", "/su/bin/su"
  };

  public static bool IsRootedDevice() {
    return _suPaths.Any(File.Exists);
  }
}
