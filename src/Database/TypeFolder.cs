/*
 * Wraps one folder path string, which stays null unless it is given to the one-argument
 * constructor or set through Folder.
 */
namespace MediaPortal.Database
{
  public class TypeFolder
  {
    #region Members

    private string sFolder;

    #endregion

    #region Properties

    public string Folder
    {
      get { return sFolder; }
      set { sFolder = value; }
    }

    #endregion

    #region Constructor

    public TypeFolder()
    {
    }

    public TypeFolder(string pFolder)
    {
      sFolder = pFolder;
    }

    #endregion
  }
}
