// Stand-in for MediaPortal's utilities (MediaPortal.Util.Utils in the host program), which are not to be had.
using System.Text.RegularExpressions;

namespace MediaPortal.Util
{
  public static class Utils
  {
    // the part of a stacked file name that numbers it: "cd1", "part 2", "disc-1", "dvd3", each before the extension
    private static readonly Regex[] stackExpressions = new Regex[]
    {
      new Regex(@"[-_. ]+(cd|dvd|part|pt|disc|disk)[-_. ]*[0-9]+(?=\.[^.]*$|$)", RegexOptions.IgnoreCase)
    };

    public static Regex[] StackExpression()
    {
      return stackExpressions;
    }

    public static void RemoveStackEndings(ref string strFileName)
    {
      foreach (Regex expression in stackExpressions)
      {
        strFileName = expression.Replace(strFileName, "");
      }
    }

    public static string RemoveTrailingSlash(string strLine)
    {
      if (string.IsNullOrEmpty(strLine))
      {
        return strLine;
      }
      return strLine.TrimEnd('\\', '/');
    }
  }
}
