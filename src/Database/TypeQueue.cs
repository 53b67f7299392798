/*
 * Describes one queued database request: the database, entity and transaction as ints, plus a Data
 * object that a handler casts to its entity type, as DataManager.ProcessWriter does with writer.
 */
using System;

namespace MediaPortal.Database
{
  public class TypeQueue
  {
    #region Members

    private string sForeignKeyName;
    /// <summary>
    /// The -1 defaults match no member of ClientDatabase, Entity or Transaction, all of which start
    /// at 1, so an unset field can be told apart from a real one.
    /// </summary>
    private int nDatabase = -1;
    private int nEntity = -1;
    private int nTransaction = -1;
    private Object data;

    #endregion

    #region Properties

    public string ForeignKeyName
    {
      get { return sForeignKeyName; }
      set { sForeignKeyName = value; }
    }

    public int Database
    {
      get { return nDatabase; }
      set { nDatabase = value; }
    }

    public int Entity
    {
      get { return nEntity; }
      set { nEntity = value; }
    }

    public int Transaction
    {
      get { return nTransaction; }
      set { nTransaction = value; }
    }

    public Object Data
    {
      get { return data; }
      set { data = value; }
    }

    #endregion

    #region Constructor

    public TypeQueue()
    {
    }

    public TypeQueue(string pForeignKeyName, int pDatabase, int pEntity, int pTransaction, Object pData)
    {
      sForeignKeyName = pForeignKeyName;
      nDatabase = pDatabase;
      nEntity = pEntity;
      nTransaction = pTransaction;
      data = pData;
    }
    #endregion
  }
}
