namespace torneTec.SetupGen.Helpers.Progress
{
    /// <summary>
    /// Progress state of this setup as it is reported to the parent process (torneTec.MasterSetup).
    /// Progress runs from 0 to 1000, the same scale the parent's MsProgress uses.
    /// </summary>
    public static class Progress
    {
        /// <summary>
        /// The last overall progress value.
        /// </summary>
        private static int currentOverAllProgress;

        /// <summary>
        /// Gets the overall progress (0..1000) last reported to the parent. Only
        /// PipeCommunication.SendMessage sets it, and it only ever rises: smaller or equal values
        /// are dropped, as in the parent's MsProgress.
        /// </summary>
        public static int CurrentOverAllProgress
        {
            get { return currentOverAllProgress; }
            internal set
            {
                if (value <= currentOverAllProgress)
                {
                    return;
                }

                currentOverAllProgress = value;
            }
        }

        /// <summary>
        /// Gets or sets the display name of the setup. It is sent with every progress message and
        /// shown by the parent.
        /// </summary>
        public static string ProgressSetupName { get; set; }
    }
}
