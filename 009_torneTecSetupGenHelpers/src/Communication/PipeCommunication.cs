using System;
using System.IO;
using System.IO.Pipes;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.Communication
{
    /// <summary>
    /// Reports the progress of this setup to the parent process (torneTec.MasterSetup) through the
    /// two named pipes the parent creates and passes with --pipe1 and --pipe2. Messages go to the
    /// parent through the first pipe, one per line, in the form
    /// "&lt;value&gt;#&lt;setup name&gt;#&lt;action&gt;" that the parent's
    /// MsProgress.ProgressMsgConverter parses. The second pipe is the parent's channel to this
    /// process.
    /// </summary>
    public sealed class PipeCommunication
    {
        /// <summary>
        /// Separates the value, the setup name and the action text of a message.
        /// </summary>
        public const string MESSAGE_SPLIT_SYMBOL = "#";

        /// <summary>
        /// How long to wait for each of the parent's pipes, in milliseconds.
        /// </summary>
        private const int ConnectTimeout = 10000;

        /// <summary>
        /// The single instance.
        /// </summary>
        private static readonly PipeCommunication instance = new PipeCommunication();

        /// <summary>
        /// Object used for locking, as messages may come from several threads.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// The pipe to the parent (--pipe1).
        /// </summary>
        private NamedPipeClientStream pipeToParent;

        /// <summary>
        /// The pipe from the parent (--pipe2).
        /// </summary>
        private NamedPipeClientStream pipeFromParent;

        /// <summary>
        /// Writes the message lines to pipeToParent; null while no pipe is connected.
        /// </summary>
        private StreamWriter messageWriter;

        /// <summary>
        /// Prevents a default instance of the <see cref="PipeCommunication"/> class from being created.
        /// </summary>
        private PipeCommunication()
        {
        }

        /// <summary>
        /// Gets the process-wide instance.
        /// </summary>
        public static PipeCommunication Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Connects to the parent's pipes.
        /// </summary>
        /// <param name="pipe1">Name of the pipe the parent reads the progress messages from.</param>
        /// <param name="pipe2">Name of the pipe the parent writes to.</param>
        /// <exception cref="TimeoutException">A pipe could not be connected in time.</exception>
        public void ConnectToPipes(string pipe1, string pipe2)
        {
            lock (this.lockObject)
            {
                this.pipeToParent = new NamedPipeClientStream(".", pipe1, PipeDirection.Out);
                this.pipeToParent.Connect(ConnectTimeout);
                this.pipeFromParent = new NamedPipeClientStream(".", pipe2, PipeDirection.In);
                this.pipeFromParent.Connect(ConnectTimeout);
                this.messageWriter = new StreamWriter(this.pipeToParent) { AutoFlush = true };
                Logger.Instance.LogTraceMessage("Connected to pipes \"{0}\" and \"{1}\".", pipe1, pipe2);
            }
        }

        /// <summary>
        /// Sends a progress message to the parent and updates Progress.CurrentOverAllProgress. Does
        /// nothing when no pipe is connected.
        /// </summary>
        /// <param name="message">
        /// "&lt;progress 0..1000&gt;#&lt;text&gt;". A leading 0 keeps the current value and only
        /// changes the text. The setup name (Progress.ProgressSetupName) is put between value and text.
        /// </param>
        /// <param name="waitForPipeDrain">
        /// Waits until the parent has read the message, so the last messages before the process
        /// ends are not lost. Unix pipes have no such wait; there the message is only flushed.
        /// </param>
        /// <param name="logMessage">Writes the message to the trace log; off for frequent messages.</param>
        public void SendMessage(string message, bool waitForPipeDrain = false, bool logMessage = true)
        {
            lock (this.lockObject)
            {
                if (this.messageWriter == null)
                {
                    return;
                }

                int separator = message.IndexOf(MESSAGE_SPLIT_SYMBOL, StringComparison.Ordinal);
                int value;
                int.TryParse(separator < 0 ? string.Empty : message.Substring(0, separator), out value);
                string actionText = message.Substring(separator + 1);

                if (value == 0)
                {
                    value = Progress.Progress.CurrentOverAllProgress;
                }
                else
                {
                    Progress.Progress.CurrentOverAllProgress = value;
                }

                string pipeMessage = value + MESSAGE_SPLIT_SYMBOL + Progress.Progress.ProgressSetupName + MESSAGE_SPLIT_SYMBOL + actionText;
                if (logMessage)
                {
                    Logger.Instance.LogTraceMessage("Progress message: " + pipeMessage);
                }

                try
                {
                    this.messageWriter.WriteLine(pipeMessage);
                    if (waitForPipeDrain)
                    {
                        try
                        {
                            this.pipeToParent.WaitForPipeDrain();
                        }
                        catch (PlatformNotSupportedException)
                        {
                            // Unix pipes: the message is already flushed.
                        }
                    }
                }
                catch (IOException ex)
                {
                    // The progress is only shown by the parent; a parent that closed its pipe
                    // must not stop the setup. Later messages are dropped.
                    Logger.Instance.LogWarningMessage("Progress message could not be sent, the pipe is closed: " + ex.Message);
                    this.messageWriter = null;
                }
            }
        }
    }
}
