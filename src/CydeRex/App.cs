/*
 * A single shared App gives the warehouse connect string from the DwConnectString setting.
 */
using CTS.Data;

namespace CydeRex {
  public class App {
    public static App Instance { get; } = new App();

    public AppConnection Connection { get; } = new AppConnection();

    public class AppConnection {
      public string DwConnectString => Settings.Get("DwConnectString");
    }
  }
}
