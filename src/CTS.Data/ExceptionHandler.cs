/*
 * Logs an exception and its message at the level the caller picks.
 */
using System;
using Serilog;
using Serilog.Events;

namespace CTS.Data {
  public static class ExceptionHandler {
    public static void Handle(Exception ex, object context, LogEventLevel level) {
      Log.Write(level, ex, "{Message}", ex.Message);
    }
  }
}
