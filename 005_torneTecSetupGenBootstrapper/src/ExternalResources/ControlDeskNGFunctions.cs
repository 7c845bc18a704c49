/*
 * ControlDesk configuration: its configuration folder in the product's ProgramData folder
 * (writable for every user), and the In2soft configuration file, whose [PROPERTY] references are
 * filled with the setup's values.
 */
using System;
using System.IO;
using System.Text;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers;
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
        /// "install" creates the ControlDesk folder of the product's ProgramData folder, "remove"
        /// deletes it.
        /// </summary>
        public void ConfigureControlDeskNG(string installState)
        {
            string folder = Path.Combine(Globals.Properties.GetProperty("CommonAppDataFolder"), "torneTec", Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE"), "ControlDesk");
            if ("install" == installState)
            {
                Directory.CreateDirectory(folder);
                Filesystem.SetFolderPermissionsEveryoneModify(folder);
            }
            else if ("remove" == installState && Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Logger.Instance.LogInfoMessage("ControlDesk configuration ({0}): <{1}>", installState, folder);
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
