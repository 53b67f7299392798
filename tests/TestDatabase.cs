using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;

using MediaPortal.Database;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Databases.Tests
{
  /// <summary>
  /// A database folder of its own for each test, and DataManager's queue thread started once, as the program starts it.
  /// </summary>
  public class TestDatabase : IDisposable
  {
    static TestDatabase()
    {
      // Started once for every test class, as the program starts it. A background thread does not
      // keep the test process alive after the run.
      DataManager._getDatabaseQueueThread = new Thread(DataManager.GetDatabaseQueueThread) { IsBackground = true };
      DataManager._getDatabaseQueueThread.Start();
    }

    public string Folder { get; private set; }

    public TestDatabase()
    {
      // Writes still queued by an earlier test land in that test's folder before the variable
      // points somewhere new.
      Drain();
      Folder = Path.Combine(Path.GetTempPath(), "mp-db-" + Guid.NewGuid().ToString("N"));
      Environment.SetEnvironmentVariable("MEDIAPORTAL_DATABASE_DIR", Folder);
    }

    public void Dispose()
    {
      Drain();
      // Pooled connections are released so the deletion of the database folder is not blocked by
      // open files.
      SQLiteConnection.ClearAllPools();
      Directory.Delete(Folder, true);
    }

    public static void Enqueue(ClientDatabase pDatabase, Entity pEntity, Transaction pTransaction, object pItem, string pForeignKeyName = null)
    {
      DataManager.EnQueueData(new TypeQueue(pForeignKeyName, (int)pDatabase, (int)pEntity, (int)pTransaction, pItem));
    }

    /// <summary>
    /// Waits until the queue thread has written all that was queued: a no-op item queued last is taken only after the rest.
    /// </summary>
    public static void Drain()
    {
      // The queue is taken in order, so once this empty item is gone, everything queued before it
      // has been written.
      DataManager.EnQueueData(new TypeQueue());
      // Polls every 20 ms and fails the test after 60 seconds, so a stuck queue thread cannot hang
      // the run.
      DateTime end = DateTime.Now.AddSeconds(60);
      while (DataManager.HasDataInQueue())
      {
        Assert.True(DateTime.Now < end, "the queue thread did not empty the queue");
        Thread.Sleep(20);
      }
    }

    /// <summary>
    /// Reads the first column of each row of a query on a database file.
    /// </summary>
    public static List<string> Read(string pFile, string pSql)
    {
      List<string> rows = new List<string>();
      // With pooling off, disposing the connection closes the file, so a read never holds it open
      // for later writes or deletion.
      using (SQLiteConnection connection = new SQLiteConnection("data source=" + pFile + ";Pooling=false"))
      {
        connection.Open();
        using (SQLiteCommand command = new SQLiteCommand(pSql, connection))
        using (SQLiteDataReader reader = command.ExecuteReader())
        {
          while (reader.Read())
          {
            // Values of any column type come back as text, so the asserts compare strings.
            rows.Add(Convert.ToString(reader.GetValue(0)));
          }
        }
      }
      return rows;
    }
  }
}
