namespace Tornetec.Regfree.Utilities
{
	using System;
	using System.IO;
	using System.Linq;
	using Microsoft.Manifest;
	using Properties;

	/// <summary>
	/// 	Utility methodes to find assemblies within a specified directory hierarchy.
	/// </summary>
	internal static class AssemblyFinder
	{
		/// <summary>
		/// 	Returns the full name of the corresponding assembly idetified within the
		/// 	provided <cref>dependency</cref>.
		/// </summary>
		/// <param name="dependency">
		/// 	A valid instance of <cref>dependency</cref> which has been loaded from a manifest.
		/// </param>
		/// <param name="assemblyDirectory">
		/// 	The full path of the directory in which the search should be conducted.
		/// </param>
		/// <returns>
		/// 	In case the described assembly is found its full path and the name is returned.
		/// 	If no corresponding assembly can be found in the given path <c>null</c> is returned.
		/// </returns>
		/// <remarks>
		/// 	If a file listed in the assembly's manifest is located in a sub directory whose name
		/// 	ends with a number after the assembly name, that trailing number part is removed
		/// 	from the path before the file is checked.
		/// </remarks>
		public static string Find(Microsoft.Manifest.dependency dependency, string assemblyDirectory)
		{
			var name = dependency.dependentAssembly.assemblyIdentity.name;
		    return RetrieveDllFileName(assemblyDirectory, name);
		}

		private static string RetrieveDllFileName(string assemblyDirectory, string name)
		{
			string result = null;

			var fileInfo = new FileInfo(Path.Combine(assemblyDirectory, name + Resources.DefaultManifestExtension));
		    if (fileInfo.Exists)
		    {
		        var currentManifest = AssemblyConverter.FromFile(fileInfo.FullName);
		        if (currentManifest?.file != null)
		        {
		            foreach (var x in currentManifest.file)
		            {
		                var sourcePath = Path.Combine(assemblyDirectory, x.name);

		                // Handle files which are inside a sub directory with matching
		                // number next to the assemblies name.
		                var filter = new System.Text.RegularExpressions.Regex(@"\.dll\\\d+$");
		                if (filter.IsMatch(sourcePath))
		                {
		                    var index = sourcePath.LastIndexOf("\\", StringComparison.Ordinal);
		                    sourcePath = sourcePath.Substring(0, index);
		                }

		                var deploymentFile = new FileInfo(sourcePath);
		                if (
		                    deploymentFile.Exists &&
		                    deploymentFile.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
		                {
		                    result = sourcePath;
		                }
		            }
		        }
		    }
		    else
		    {
		        result = Path.Combine(assemblyDirectory, name + ".dll");

		        var assemblyFile = new FileInfo(result);
		        if (!assemblyFile.Exists)
		        {
		            result = null;
		        }
		    }

            return result;
		}
	}
}
