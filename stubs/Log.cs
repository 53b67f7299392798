// Stand-in for MediaPortal's logger (MediaPortal.GUI.Library.Log in the host program), which is not to be had.
// It appends real log lines to MediaPortal.log beside the running program and never throws.
using System;
using System.IO;

namespace MediaPortal.GUI.Library
{
  public static class Log
  {
    private static readonly object logLock = new object();
    private static readonly string logFile = Path.Combine(AppContext.BaseDirectory, "MediaPortal.log");

    public static void Debug(string format, params object[] arg)
    {
      Write("Debug", format, arg);
    }

    public static void Info(string format, params object[] arg)
    {
      Write("Info", format, arg);
    }

    public static void Error(string format, params object[] arg)
    {
      Write("Error", format, arg);
    }

    public static void Error(Exception ex)
    {
      Write("Error", "{0}", new object[] { ex });
    }

    private static void Write(string level, string format, object[] arg)
    {
      try
      {
        string message;
        try
        {
          message = string.Format(format, arg);
        }
        catch (FormatException)
        {
          message = format + " " + string.Join(" ", arg);
        }
        lock (logLock)
        {
          File.AppendAllText(logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
        }
      }
      catch (Exception)
      {
      }
    }
  }
}
