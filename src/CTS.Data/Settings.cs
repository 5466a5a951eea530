/*
 * Reads named top-level values from the settings JSON that ConsoleApp's constructor stores in
 * File; nested classes parse some into typed values.
 */
using System;
using System.Text.Json;

namespace CTS.Data {
  /// <summary>
  /// Values of the settings file that ConsoleApp loads.
  /// </summary>
  public static class Settings {
    public static JsonElement File { get; internal set; }

    /// <summary>
    /// GetProperty throws KeyNotFoundException when the name is absent.
    /// </summary>
    public static string Get(string name) => File.GetProperty(name).ToString();

    public static class Licensing {
      /// <summary>
      /// Parsing is case-sensitive and throws unless the text names a StoreType member.
      /// </summary>
      public static StoreType StoreType => Enum.Parse<StoreType>(Get("StoreType"));
    }

    public static class Shared {
      public static short StoreNumber => short.Parse(Get("StoreNumber"));
    }
  }
}
