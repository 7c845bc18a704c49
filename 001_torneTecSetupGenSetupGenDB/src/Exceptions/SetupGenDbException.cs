/*
 * Exception type for this database layer, with the three standard constructors passing message and
 * inner exception through to Exception.
 */
namespace torneTec.SetupGen.SetupGenDB.Exceptions
{
  using System;

  public class SetupGenDbException : Exception
  {
    public SetupGenDbException()
      : base()
    {
    }

    public SetupGenDbException(string message)
      : base(message)
    {
    }

    public SetupGenDbException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }
}
