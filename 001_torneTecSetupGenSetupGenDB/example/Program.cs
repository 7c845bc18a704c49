using System;
using torneTec.SetupGen.SetupGenDB;

namespace torneTec.SetupGen.SetupGenDB.Example
{
  /// <summary>
  /// Example for SetupGenDB: reads a setup database (.mdb/.accdb) and prints its dump; given a second
  /// database, it also tells whether the two are equal.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length < 1 || args.Length > 2)
      {
        Console.Error.WriteLine("usage: SetupGenDbDump.exe <setup.mdb> [<other.mdb>]");
        return 2;
      }

      SetupGenDB setupGenDb = new SetupGenDB();
      setupGenDb.ReadFromArchive(args[0]);
      Console.WriteLine(setupGenDb.ToString());

      if (args.Length == 2)
      {
        SetupGenDB other = new SetupGenDB();
        other.ReadFromArchive(args[1]);
        Console.WriteLine(setupGenDb.Equals(other) ? "The databases are equal." : "The databases differ.");
      }

      return 0;
    }
  }
}
