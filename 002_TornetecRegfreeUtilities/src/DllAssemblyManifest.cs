namespace Tornetec.Regfree.Utilities
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using Microsoft.Manifest;
    using Properties;

    /// <summary>
	/// 	Provides access to a DLL's meta information including the manifest as
	/// 	well as the resource listing.
	/// </summary>
	public class DllAssemblyManifest : ManifestAssembly
    {
        private const int SharingViolationHResult = unchecked((int)0x80070020);

        /// <summary>
        /// 	Initializes a new instance of the <see cref="DllAssemblyManifest" /> class.
        /// </summary>
        /// <param name="filePath">
        ///		An instance of <cref>FileInfo</cref> pointing to a .dll file.
        ///		This parameter must not be <see langword="null" />.
        /// </param>
        /// <remarks>
        /// 	This an indirect constructor which specfies the path and the filename of an assembly
        /// 	already offered as a new instance of <cref>FileInfo</cref>.
        /// </remarks>
        public DllAssemblyManifest(FileInfo filePath) : base(filePath)
		{
			RelativeCheckDone = false;
            using (var PeHeader = new PeHeader(filePath.FullName))
            {
                HasExecutableCode = !PeHeader.HasNoExecutionCode;
            }
		}

		/// <summary>
		/// 	Gets the type of the assembly.
		/// </summary>
		/// <value>
		/// 	This accessor returns <see cref="Utilities.AssemblyType.Dll" />
		/// </value>
		/// <remarks>
		/// 	This accessor implements <see cref="ManifestAssembly.AssemblyType" />.
		/// </remarks>
		public override AssemblyType AssemblyType
		{
			get { return Utilities.AssemblyType.Dll; }
		}

		/// <summary>
		/// 	Gets the value indicating that a registration is required
		/// 	for the DLL.
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> in case a registration is required
		/// 	<see langword="false" /> in case no registration is required.
		/// </value>
		public bool RegistrationRequired
		{
			get { return IsManaged && RunningOnXp; }
		}

		/// <summary>
		/// 	Gets or sets the value indicating that the assembly is already registered.
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> ifthe assembly file is registered;
		/// 	<see langword="false" /> in case it needs to be registered.
		/// </value>
		public bool IsRegistered { get; set; }
        /// <summary>
        /// 	Gets or sets the value indicating that the assembly contains executable code.
        /// </summary>
        /// <value>
        /// 	<see langword="true" /> ifthe assembly contains executable code;
        /// 	<see langword="false" /> in case it does not. The latter will be typical for so called
        /// 	satellite assemblies whcih only contain translated resources.
        /// </value>
        public bool HasExecutableCode { get; set; }

        /// <summary>
		/// 	Gets the manifest type of this component.
		/// </summary>
		/// <value>
		/// 	This method returns value <c>2</c> as defined within the interface declraration of ISxSManifest.
		/// </value>
		/// <remarks>
		/// 	This accessor implements <see cref="ManifestAssembly.ManifestType" />
		/// </remarks>
		protected override uint ManifestType
		{
			get { return 2; }
		}

        private bool RelativeCheckDone { get; set; }

        /// <summary>
        /// 	Writes the relative manifest if it does not exist.
        /// </summary>
        /// <param name="mainassemblyPath">
        /// 	Provides the path of the main assembly. This path is used to write the manifest to.
        ///		This parameter must not be <see langword="null" />.
        /// </param>
        /// <param name="mergeManifests">
        /// 	Indicates whether the merge feature is used or not. In case merge is used the
        /// 	manifest is only returned but not written to file.
        ///		This parameter must not be <see langword="null" />.
        /// </param>
        /// <param name="error">
        /// 	Provides information about an error if one occurred. This value will be an
        /// 	empty string in case no error occurred.
        /// </param>
        /// <returns>
        /// 	<see langword="null" /> in case an error occurred; otherwise the path
        /// 	and file name of the manifest written to a file. In case merge is being
        /// 	used the return value will be <see langword="null" />.
        /// </returns>
        public string CheckWriteRelativeManifest(string mainassemblyPath, bool mergeManifests, out string error)
        {
            var manifestPath = string.Empty;
            error = string.Empty;

            if (!RelativeCheckDone)
            {
                RelativeCheckDone = true;
                var relativePath = PathHandler.GetRelativePath(mainassemblyPath, FileName);
                if (!string.IsNullOrEmpty(relativePath))
                {
                    var manifestFile = Path.GetFileNameWithoutExtension(FileName) + Resources.DefaultManifestExtension;
                    var mainAssemblyManifestPath = Path.Combine(mainassemblyPath, manifestFile);
                    var fileName = Path.GetFileName(FileName);

                    if (mergeManifests)
                    {
                        if (!IsManaged &&
                            (Manifest.file != null) &&
                            (Manifest.file.Length > 0))
                        {
                            if (fileName != null)
                            {
                                for (var i = 0; i < Manifest.file.Length; i++)
                                {
                                    var index = Manifest.file[i].name;
                                    Manifest.file[i].name = Path.Combine(relativePath, index);
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            var displayManifest = AssemblyConverter.FromString(AssemblyConverter.ToString(Manifest));
                            if (!IsManaged &&
                                (displayManifest.file != null) &&
                                (displayManifest.file.Length > 0))
                            {
                                if (fileName != null)
                                {
                                    for (var i = 0; i < displayManifest.file.Length; i++)
                                    {
                                        var index = displayManifest.file[i].name;
                                        displayManifest.file[i].name = Path.Combine(relativePath, index);
                                    }
                                }
                            }

                            manifestPath = AssemblyConverter.TryToFile(mainAssemblyManifestPath, displayManifest, out error)
                                               ? mainAssemblyManifestPath
                                               : null;
                        }
                        catch (Exception exception)
                        {
                            // A sharing violation is tolerated,
                            // but for other errors something went wrong.
                            if (Marshal.GetHRForException(exception) != SharingViolationHResult)
                            {
                                manifestPath = null;
                                error = exception.Message;
                            }
                        }
                    }
                }
            }

            return manifestPath;
        }
    }
}
