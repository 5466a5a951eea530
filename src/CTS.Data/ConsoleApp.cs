using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Serilog;

namespace CTS.Data {
  /// <summary>
  /// Sets up the console log and the settings of a console job, and holds its single-instance mutex.
  /// </summary>
  public sealed class ConsoleApp : IDisposable {
    Mutex mutex;
    bool owned;

    public ConsoleApp(string[] args, bool flag) {
      Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Console().CreateLogger();
      var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "InvBatchProc.json");
      Settings.File = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
    }

    /// <summary>
    /// Takes the mutex named after the entry assembly without waiting; false when another process holds it.
    /// </summary>
    public bool AcquireMutex() {
      mutex = new Mutex(false, Assembly.GetEntryAssembly().GetName().Name);
      return owned = mutex.WaitOne(0);
    }

    public void Dispose() {
      if (owned) mutex.ReleaseMutex();
      mutex?.Dispose();
    }
  }
}
