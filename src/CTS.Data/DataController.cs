/*
 * Exposes the default database connect string from the DefaultConnectString setting.
 */
namespace CTS.Data {
  public static class DataController {
    public static class DefaultConnection {
      public static string ConnectString => Settings.Get("DefaultConnectString");
    }
  }
}
