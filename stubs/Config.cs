// Stand-in for MediaPortal's configuration (MediaPortal.Configuration.Config in the host program), which is not to be had.
// The database folder is MEDIAPORTAL_DATABASE_DIR when set, else the folder "database" beside the running program.
using System;
using System.IO;

namespace MediaPortal.Configuration
{
  public static class Config
  {
    public enum Dir
    {
      Database
    }

    public static string GetFile(Dir directory, string fileName)
    {
      string folder = Environment.GetEnvironmentVariable("MEDIAPORTAL_DATABASE_DIR");
      if (string.IsNullOrEmpty(folder))
      {
        folder = Path.Combine(AppContext.BaseDirectory, "database");
      }
      return Path.Combine(folder, fileName);
    }
  }
}
