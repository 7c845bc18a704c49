/*
 * Wraps command-line arguments that contain a space in double quotes, in place. Example: C:\My Dir
 * becomes "C:\My Dir", and "C:\My Dir" stays the same because existing outer quotes are trimmed
 * first; text without a space is returned unchanged.
 */
using System;
using System.Linq;

namespace torneTec.SetupGen.MasterSetup.Helper.StringOperations
{
  public static class StringQuotation
  {
    public static string QuoteIfWhiteSpace(string str)
    {
      Char[] delimiter = { '\"' };
      if (str.Contains(" "))
      {
        str = str.Trim(delimiter);
        str = "\"" + str + "\"";
      }
      return str;
    }

    public static void QuoteCmdArgumentsIfRequired(ref string[] argList)
    {
      for (int i = 0; i < argList.Length; i++)
      {
        argList[i] = QuoteIfWhiteSpace(argList[i]);
      }
    }
  }
}
