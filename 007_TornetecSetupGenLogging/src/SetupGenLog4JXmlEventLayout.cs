using NLog;
using NLog.Config;
using NLog.LayoutRenderers;
using NLog.Layouts;

namespace Tornetec.SetupGen.Logging
{
    /// <summary>
    /// Renders one log4j:event element per log entry. The message id and the category the logger
    /// passes as event properties (MessageId, DsCategory) are written as log4j:data elements.
    /// </summary>
    [LayoutRenderer(Name)]
    public class SetupGenLog4JXmlEventLayoutRenderer : Log4JXmlEventLayoutRenderer
    {
        public const string Name = "setupgenlog4jxmlevent";

        public SetupGenLog4JXmlEventLayoutRenderer()
        {
            this.IncludeEventProperties = true;
        }

        /// <summary>
        /// Makes the renderer known to NLog by its name.
        /// </summary>
        public static void Register()
        {
            ConfigurationItemFactory.Default.LayoutRenderers.RegisterDefinition(Name, typeof(SetupGenLog4JXmlEventLayoutRenderer));
        }
    }

    /// <summary>
    /// The layout of the XML log file: each entry rendered by <see cref="SetupGenLog4JXmlEventLayoutRenderer"/>.
    /// </summary>
    [Layout(Name)]
    public class SetupGenLog4JXmlEventLayout : Layout
    {
        public const string Name = "SetupGenLog4JXmlEventLayout";

        private readonly SetupGenLog4JXmlEventLayoutRenderer renderer = new SetupGenLog4JXmlEventLayoutRenderer();

        /// <summary>
        /// Makes the layout known to NLog by its name.
        /// </summary>
        public static void Register()
        {
            ConfigurationItemFactory.Default.Layouts.RegisterDefinition(Name, typeof(SetupGenLog4JXmlEventLayout));
        }

        protected override string GetFormattedMessage(LogEventInfo logEvent)
        {
            return this.renderer.Render(logEvent);
        }
    }
}
