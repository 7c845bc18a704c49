/*
 * Registers the XIL API implementation: its implementation manifest (an installed template whose
 * [PROPERTY] references are filled with the setup's values) is copied into the manifest folder.
 */
using System.IO;
using torneTec.SetupGen.Bootstrapper.DataStores;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    public class XILAPI
    {
        public void ConfigureIMF(string file, string path)
        {
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, Path.GetFileName(file)), VariablePattern.ReplaceVariables(File.ReadAllText(file)));
        }
    }
}
