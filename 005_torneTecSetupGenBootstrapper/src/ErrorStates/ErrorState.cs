/*
 * Holds one shared error level per installation phase and adds them into a single collected value;
 * every member is static, so all parts of the launcher read and write the same numbers.
 */
namespace torneTec.SetupGen.Bootstrapper.ErrorStates {
  public class ErrorState {

    public static int PreMsiErrorLevel_3 { get; set; }
    public static int ExecuteErrorLevel_4 { get; set; }
    public static int InternalBSActionStoreErrorLevel_5 { get; set; }
    public static int GuiMsiErrorLevel_6 { get; set; }
    public static int PostMsiErrorLevel_7 { get; set; }

    /// <summary>
    /// Plain sum of the five phase levels: with only the execute phase at -1000 it gives -1000, and
    /// two phases at -1000 give -2000.
    /// </summary>
    public static int ErrorLevelCollected {
      get {
        return ErrorState.PreMsiErrorLevel_3
          + ErrorState.ExecuteErrorLevel_4
          + ErrorState.InternalBSActionStoreErrorLevel_5
          + ErrorState.GuiMsiErrorLevel_6
          + ErrorState.PostMsiErrorLevel_7;
      }
    }

    /// <summary>
    /// Creating any instance zeroes the shared static levels for every reader, not just for this
    /// object.
    /// </summary>
    public ErrorState() {
      PreMsiErrorLevel_3 = 0;
      ExecuteErrorLevel_4 = 0;
      InternalBSActionStoreErrorLevel_5 = 0;
      GuiMsiErrorLevel_6 = 0;
      PostMsiErrorLevel_7 = 0;
    }
  }
}
