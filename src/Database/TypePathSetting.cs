/*
 * Pairs a path name with one tag name and value, all strings. The three-argument constructor fills
 * them in that order; the parameterless one leaves all three null for later assignment.
 */
namespace MediaPortal.Database
{
  public class TypePathSetting
  {
    #region Members

    private string sPathName;
    private string sTagName;
    private string sTagValue;

    #endregion

    #region Properties

    public string PathName
    {
      get { return sPathName; }
      set { sPathName = value; }
    }

    public string TagName
    {
      get { return sTagName; }
      set { sTagName = value; }
    }

    public string TagValue
    {
      get { return sTagValue; }
      set { sTagValue = value; }
    }

    #endregion

    #region Constructor

    public TypePathSetting()
    {
    }

    public TypePathSetting(string pPathName, string pTagName, string pTagValue)
    {
      sPathName = pPathName;
      sTagName = pTagName;
      sTagValue = pTagValue;
    }

    #endregion
  }
}
