/*
 * Tests FolderDatabase's per-folder settings. Values are stored under a path and a key, read back
 * with GetFolderSetting, and a path without its own value takes the value of its nearest stored
 * ancestor, then that of the entry stored as "root". The constructor builds the file and loads the
 * caches, so each test starts writing straight away. Tests either read the cache at once or drain
 * the queue and query FolderDatabase3.db3 with SQL. ViewState is a small object type used to show
 * that a whole object is stored and restored.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using MediaPortal.Database;
using MediaPortal.Folder.Database;
using Xunit;

namespace Databases.Tests
{
  public class ViewState
  {
    public string Layout { get; set; }
    public int SortBy { get; set; }
  }

  /// <summary>
  /// Folder settings go to the cache at once and, through the queue thread, to FolderDatabase3.db3.
  /// </summary>
  public class FolderTests : TestDatabase
  {
    public FolderTests()
    {
      FolderDatabase.BuildDatabase();
      FolderDatabase.InitializeData(true);
    }

    /// <summary>
    /// Wraps the out parameter of GetFolderSetting. (T)value throws for a value type when nothing
    /// is found, so Get&lt;int&gt; is only used where a value is known to exist.
    /// </summary>
    private static T Get<T>(string pPath, string pKey)
    {
      object value;
      FolderDatabase.GetFolderSetting(pPath, pKey, typeof(T), out value);
      return (T)value;
    }

    [Fact]
    public void AStoredSettingReadsBackAfterAReload()
    {
      FolderDatabase.AddFolderSetting(@"D:\Grassroots", "view", typeof(ViewState), new ViewState { Layout = "icons", SortBy = 3 });
      Drain();
      FolderDatabase.InitializeData(true);

      ViewState read = Get<ViewState>(@"D:\Grassroots", "view");
      Assert.Equal("icons:3", read.Layout + ":" + read.SortBy);
      object view;
      FolderDatabase.GetViewSetting(@"D:\Grassroots", "view", typeof(ViewState), out view);
      Assert.Equal("icons", ((ViewState)view).Layout);
      ArrayList paths = new ArrayList();
      // Fills paths with the stored paths under D:\ that carry the key; here only D:\Grassroots.
      FolderDatabase.GetPath(@"D:\", ref paths, "view");
      Assert.Equal(new[] { @"D:\Grassroots" }, paths.ToArray());

      // a view setting asked for a path that has none drops that path
      FolderDatabase.GetViewSetting(@"D:\Empty", "view", typeof(ViewState), out view);
      Assert.Null(view);
      Assert.False(FolderDatabase.HasTblPath(@"D:\Empty"));
      // one asked for a key that a stored path lacks leaves the path and its settings
      FolderDatabase.GetViewSetting(@"D:\Grassroots", "sort", typeof(ViewState), out view);
      Assert.Null(view);
      Assert.Equal("icons", Get<ViewState>(@"D:\Grassroots", "view").Layout);
      Drain();
      Assert.Equal(new[] { @"D:\Grassroots" }, Read(StorageHelper.FolderDatabaseDisk, "SELECT strPath FROM tblPath"));
    }

    [Fact]
    public void ASubfolderGetsItsParentsSettingAndAFolderWithNoParentTheRoots()
    {
      FolderDatabase.AddFolderSetting("root", "sort", typeof(List<string>), new List<string> { "root" });
      FolderDatabase.AddFolderSetting(@"C:\Music", "sort", typeof(List<string>), new List<string> { "music" });

      // The Blue Note folder has no entry of its own, and C:\Music is its nearest stored ancestor.
      // D:\Podcasts has no stored ancestor, so it gets the root's value.
      Assert.Equal(new[] { "music" }, Get<List<string>>(@"C:\Music\Jazz\Blue Note", "sort"));
      Assert.Equal(new[] { "root" }, Get<List<string>>(@"D:\Podcasts", "sort"));
    }

    [Fact]
    public void DeletedSettingsAreGoneFromTheCacheAndTheFile()
    {
      FolderDatabase.AddFolderSetting(@"C:\Photos", "thumbs", typeof(List<string>), new List<string> { "large" });
      FolderDatabase.AddFolderSetting(@"C:\Scans", "thumbs", typeof(List<string>), new List<string> { "small" });
      // After this delete and the path delete below, nothing is stored and there is no root entry,
      // so D:\Docs reads null.
      FolderDatabase.DeleteFolderSetting(@"C:\Photos", "thumbs", false);
      FolderDatabase.DeleteTblPath(FolderDatabase.GetTblPath(@"C:\Scans").idPath);
      Assert.Null(Get<List<string>>(@"D:\Docs", "thumbs"));
      // Removes settings left without a path, so both the cache and the file end up with no
      // settings.
      FolderDatabase.PurgeOrphanedFolderData();
      Drain();

      Assert.Empty(FolderDatabase.tblSettingList);
      Assert.Empty(Read(StorageHelper.FolderDatabaseDisk, "SELECT tagName FROM tblSetting"));
    }

    [Fact]
    public void ClearDownDropsAPathWhoseFolderIsGoneAndKeepsOneThatExists()
    {
      string gone = Path.Combine(Folder, "gone");
      FolderDatabase.AddFolderSetting(Folder, "view", typeof(List<string>), new List<string> { "kept" });
      FolderDatabase.AddFolderSetting(gone, "view", typeof(List<string>), new List<string> { "dropped" });

      // ClearDownFolderDB keeps the test folder, which exists, and drops the gone path along with
      // its setting.
      Assert.True(FolderDatabase.ClearDownFolderDB());
      Drain();

      Assert.Equal(new[] { Folder }, FolderDatabase.GetTblPaths().ConvertAll(p => p.strPath));
      Assert.Equal(new[] { Folder }, Read(StorageHelper.FolderDatabaseDisk, "SELECT strPath FROM tblPath"));
      Assert.Single(Read(StorageHelper.FolderDatabaseDisk, "SELECT tagName FROM tblSetting"));
    }

    [Fact]
    public void APathWithATrailingBackslashIsThePathWithout()
    {
      FolderDatabase.AddFolderSetting("root", "view", typeof(string), "root");
      // A trailing backslash is trimmed. The drive root F:\ serves F:\Clips, and E:\Series\ is
      // read back as E:\Series.
      FolderDatabase.AddFolderSetting(@"F:\", "view", typeof(string), "wide");
      FolderDatabase.AddFolderSetting(@"E:\Series\", "view", typeof(string), "list");
      FolderDatabase.AddFolderSetting(@"C:\Trail", "view", typeof(string), "icons");
      // Deleting with the trailing backslash removes C:\Trail's own value, so it falls back to the
      // root.
      FolderDatabase.DeleteFolderSetting(@"C:\Trail\", "view", false);

      Assert.Equal("wide", Get<string>(@"F:\Clips", "view"));
      Assert.Equal("list", Get<string>(@"E:\Series", "view"));
      Assert.Equal("root", Get<string>(@"C:\Trail", "view"));
    }

    [Fact]
    public void AKeyMatchesWholeWhateverItsCaseAndADeleteTakesOnlyItsKey()
    {
      FolderDatabase.AddFolderSetting("root", "view", typeof(string), "root");
      FolderDatabase.AddFolderSetting(@"C:\Photos", "View", typeof(string), "small");
      // Keys match without case, so this second add replaces "small" with "large" under the same
      // key.
      FolderDatabase.AddFolderSetting(@"C:\Photos", "view", typeof(string), "large");
      FolderDatabase.AddFolderSetting(@"C:\Music", "sort", typeof(int), 1);
      // Jazz stores only "sortasc". Asking Jazz for "sort" returns C:\Music's 1, which shows that
      // keys must match whole.
      FolderDatabase.AddFolderSetting(@"C:\Music\Jazz", "sortasc", typeof(bool), true);
      FolderDatabase.AddFolderSetting(@"C:\Radio", "sort", typeof(int), 3);
      FolderDatabase.AddFolderSetting(@"C:\Radio", "layout", typeof(int), 4);
      // Only the "sort" key goes; "layout" stays on C:\Radio.
      FolderDatabase.DeleteFolderSetting(@"C:\Radio", "sort", false);
      Drain();
      // "LAYOUT" updates the existing layout row: the file keeps the stored lower-case name with
      // the new value 5.
      FolderDatabase.SetTblSetting(new tblSetting { idPath = FolderDatabase.GetTblPath(@"C:\Radio").idPath, tagName = "LAYOUT", tagValue = "5" });
      Drain();

      Assert.Equal("large", Get<string>(@"C:\Photos", "view"));
      Assert.Equal(1, Get<int>(@"C:\Music\Jazz", "sort"));
      Assert.Equal(new[] { "layout=5" }, Read(StorageHelper.FolderDatabaseDisk, @"SELECT tagName || '=' || tagValue FROM tblSetting s JOIN tblPath p ON p.idPath = s.idPath WHERE strPath = 'C:\Radio'"));
    }

    [Fact]
    public void AnEmptyPathReadsAndDeletesTheRootsSetting()
    {
      FolderDatabase.AddFolderSetting("root", "layout", typeof(List<string>), new List<string> { "filmstrip" });

      // An empty path reads the root's setting, and an empty path in a delete removes the root's
      // setting.
      Assert.Equal(new[] { "filmstrip" }, Get<List<string>>("", "layout"));
      FolderDatabase.DeleteFolderSetting("", "layout", false);
      Assert.Null(Get<List<string>>("root", "layout"));
    }
  }
}
