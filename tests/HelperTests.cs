/*
 * Checks the static helpers in DatabaseMethods and StorageHelper. No database file is needed, so
 * this class does not derive from TestDatabase.
 */
using System.Collections.Generic;
using System.IO;

using MediaPortal.Database;
using Xunit;

namespace Databases.Tests
{
  /// <summary>
  /// The small helpers in DatabaseMethods and StorageHelper.
  /// </summary>
  public class HelperTests
  {
    [Fact]
    public void DatabaseMethodsCheckDatesStringsNumbersStackedNamesAndLockedFiles()
    {
      // An empty date becomes the text form of the smallest DateTime; a valid one is returned
      // unchanged.
      Assert.Equal("0001-01-01 00:00:00", DatabaseMethods.CheckDateTime(""));
      Assert.Equal("2026-01-01 10:00:00", DatabaseMethods.CheckDateTime("2026-01-01 10:00:00"));
      Assert.Equal("Blue", DatabaseMethods.CheckString("  Blue "));
      Assert.True(DatabaseMethods.ValidateInteger("1971"));
      Assert.False(DatabaseMethods.ValidateInteger("1971a"));
      Assert.True(DatabaseMethods.IsFileStackable("Movie cd1.avi"));
      Assert.False(DatabaseMethods.IsFileStackable("Movie.avi"));
      // RemoveStackEnding drops the " cd1" stack marker and the extension together.
      Assert.Equal("Movie", DatabaseMethods.RemoveStackEnding("Movie cd1.avi"));

      FileInfo file = new FileInfo(Path.GetTempFileName());
      Assert.False(DatabaseMethods.IsFileLocked(file));
      // on Linux FileShare.None is an advisory lock (flock), which the FileStream that IsFileLocked opens does see
      using (new FileStream(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
      {
        // IsFileLocked reports true while another stream holds the file with FileShare.None.
        Assert.True(DatabaseMethods.IsFileLocked(file));
      }
      file.Delete();
      // A file that no longer exists also counts as locked.
      Assert.True(DatabaseMethods.IsFileLocked(file));
    }

    [Fact]
    public void StorageHelperListsAnEnumAndMapsItsDescriptions()
    {
      // ToCollection pairs each member name with its value, in declaration order.
      Assert.Equal(new[] { new KeyValuePair<string, int>("Add", 1), new KeyValuePair<string, int>("Delete", 2),
                           new KeyValuePair<string, int>("Update", 3), new KeyValuePair<string, int>("Vacuum", 4) },
                   StorageHelper.ToCollection<Transaction>());
      Assert.Equal("Video Thumb BList", StorageHelper.GetDescription(Entity.VideoThumbBList));
      Assert.Equal((int)Entity.VideoThumbBList, StorageHelper.GetEnumValue<Entity>("Video Thumb BList"));
      // A description that no member carries maps to 0.
      Assert.Equal(0, StorageHelper.GetEnumValue<Entity>("Video Thumb"));
    }
  }
}
