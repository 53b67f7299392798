using System;
using System.Data.SQLite;

namespace SQLite.NET
{
  /// <summary>
  /// Opens (and so creates) a SQLite database file for the database build methods.
  /// </summary>
  public class SQLiteClient : IDisposable
  {
    private SQLiteConnection connection;

    public SQLiteClient(string pDatabaseName)
    {
      connection = new SQLiteConnection(string.Format("data source={0}", pDatabaseName));
      // Opening a file path that does not exist creates an empty database file there.
      connection.Open();
    }

    public SQLiteConnection Connection
    {
      get { return connection; }
    }

    public void Close()
    {
      if (connection != null)
      {
        connection.Close();
      }
    }

    public void Dispose()
    {
      if (connection != null)
      {
        connection.Dispose();
        // Nulling the field makes a second Dispose, or a Close afterwards, do nothing.
        connection = null;
      }
    }
  }
}
