/*
 * Exception type with the standard constructors (none, a message, or a message and an inner
 * exception), each forwarding to System.Exception.
 */
using System;

namespace torneTec.SetupGen.MasterSetup.Core.Exceptions
{
  public class MsEntityValidationException : Exception
  {
    public MsEntityValidationException()
    {
    }

    public MsEntityValidationException(string message)
      : base(message)
    {
    }

    public MsEntityValidationException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }
}
