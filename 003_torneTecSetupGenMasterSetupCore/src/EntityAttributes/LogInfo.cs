using System;

namespace torneTec.SetupGen.MasterSetup.Core.EntityAttributes
{
  /// <summary>
  /// Marker attribute with no data. Only its presence on a class or property has meaning.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
  public class LogInfo : Attribute
  {
    // Default c'tor required always.
    public LogInfo()
    {
      // Nothing to do here!
    }
  }
}
