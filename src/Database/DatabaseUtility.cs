using System;
using System.Data.SQLite;
using System.IO;

using MediaPortal.GUI.Library;
using SQLite.NET;

namespace MediaPortal.Database
{
  public class DatabaseUtility
  {
    /// <summary>
    /// Runs SQLite's integrity check, true when it passed
    /// </summary>
    public static bool IntegrityCheck(SQLiteClient pClient)
    {
      // SQLite returns the single row "ok" when no problem is found; only the first row of any
      // error list is read here.
      string result = ExecuteScalar(pClient, "PRAGMA integrity_check;");

      Log.Debug("IntegrityCheck: result: {0}", result);
      return result == "ok";
    }

    /// <summary>
    /// Sets the pragmas that the connection strings use too
    /// </summary>
    public static void SetPragmas(SQLiteClient pClient)
    {
      // page_size only applies before the file's first write, so this must run before any table is
      // created.
      ExecuteNonQuery(pClient, "PRAGMA page_size=4096;");
      ExecuteNonQuery(pClient, "PRAGMA cache_size=10000;");
      // With synchronous and the journal off, writes are not flushed and cannot be rolled back, so
      // a crash during a write can leave the file damaged.
      ExecuteNonQuery(pClient, "PRAGMA synchronous=OFF;");
      ExecuteNonQuery(pClient, "PRAGMA count_changes=OFF;");
      ExecuteNonQuery(pClient, "PRAGMA journal_mode=OFF;");
    }

    /// <summary>
    /// Creates a database file with its tables (name and CREATE statement each) when it does not exist yet;
    /// false when the new file fails SQLite's integrity check
    /// </summary>
    public static bool CreateDatabase(string pDatabaseName, string[,] pTables)
    {
      // An existing file is returned as healthy without an integrity check or table creation.
      if (File.Exists(pDatabaseName))
      {
        return true;
      }
      Log.Info("CreateDatabase: {0}", pDatabaseName);
      Directory.CreateDirectory(Path.GetDirectoryName(pDatabaseName));
      using (SQLiteClient client = new SQLiteClient(pDatabaseName))
      {
        bool isHealthy = IntegrityCheck(client);
        SetPragmas(client);
        // Each row holds a table name in column 0 and its CREATE statement in column 1. AddTable
        // failures are only logged and do not change the result.
        for (int i = 0; i < pTables.GetLength(0); i++)
        {
          AddTable(client, pTables[i, 0], pTables[i, 1]);
        }
        return isHealthy;
      }
    }

    /// <summary>
    /// Creates a table when it does not exist yet
    /// </summary>
    public static bool AddTable(SQLiteClient pClient, string pTable, string pSql)
    {
      return AddObject(pClient, "table", pTable, pSql);
    }

    /// <summary>
    /// Creates an index when it does not exist yet
    /// </summary>
    public static bool AddIndex(SQLiteClient pClient, string pIndex, string pSql)
    {
      return AddObject(pClient, "index", pIndex, pSql);
    }

    private static bool AddObject(SQLiteClient pClient, string pType, string pName, string pSql)
    {
      try
      {
        // SQLite matches object names without regard to case but this lookup compares exactly, so
        // a case variant passes here and then fails in CREATE, giving false.
        using (SQLiteCommand command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type = @type AND name = @name", pClient.Connection))
        {
          command.Parameters.AddWithValue("@type", pType);
          command.Parameters.AddWithValue("@name", pName);
          if (Convert.ToInt64(command.ExecuteScalar()) > 0)
          {
            // False means the object already exists; a failure below also returns false.
            return false;
          }
        }
        ExecuteNonQuery(pClient, pSql);
        return true;
      }
      catch (Exception ex)
      {
        Log.Error("DatabaseUtility: AddObject: {0} err:{1} sql: {2}", pName, ex.Message, pSql);
        return false;
      }
    }

    private static string ExecuteScalar(SQLiteClient pClient, string pSql)
    {
      using (SQLiteCommand command = new SQLiteCommand(pSql, pClient.Connection))
      {
        // A null or DBNull result becomes an empty string.
        return Convert.ToString(command.ExecuteScalar());
      }
    }

    private static void ExecuteNonQuery(SQLiteClient pClient, string pSql)
    {
      using (SQLiteCommand command = new SQLiteCommand(pSql, pClient.Connection))
      {
        command.ExecuteNonQuery();
      }
    }
  }
}
