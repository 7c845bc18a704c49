/*
 * ControlDesk configuration. ControlDesk is not here: ConfigureControlDeskNG only logs (its
 * arguments name no file or registry key); ConfigureIn2softConfigXml fills the [PROPERTY]
 * references of the In2soft configuration file its argument names with the setup's values.
 */
using System;
using System.IO;
using System.Text;
using torneTec.SetupGen.Bootstrapper.DataStores;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.ExternalResources
{
    public class ControlDeskNGFunctionsException : Exception
    {
        public ControlDeskNGFunctionsException(string message) : base(message) { }
        public ControlDeskNGFunctionsException(string message, Exception inner) : base(message, inner) { }
    }

    public class ControlDeskNGFunctions
    {
        /// <summary>
        /// installState: "install" or "remove".
        /// </summary>
        public void ConfigureControlDeskNG(string installState)
        {
            Logger.Instance.LogInfoMessage("ControlDesk configuration ({0}): ControlDesk is not on this system, nothing to configure.", installState);
        }

        public void ConfigureIn2softConfigXml(string file)
        {
            try
            {
                Encoding encoding;
                string content;
                using (StreamReader reader = new StreamReader(file, true))
                {
                    content = reader.ReadToEnd();
                    encoding = reader.CurrentEncoding;
                }
                File.WriteAllText(file, VariablePattern.ReplaceVariables(content), encoding);
            }
            catch (Exception ex)
            {
                throw new ControlDeskNGFunctionsException("Could not configure <" + file + ">: " + ex.Message, ex);
            }
        }
    }
}
