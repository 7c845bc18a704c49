namespace Tornetec.Regfree.Utilities
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Microsoft.Win32;
	using Properties;

	/// <summary>
	/// 	A specific container which handles notification during change process.
	/// </summary>
	public class BaseManifestList
	{
		private List<FileInfo> identifiedFiles;
		private string assemblyUsed = string.Empty;
		private string searchPath = string.Empty;

		/// <summary>
		/// 	Initializes a new instance of the <see cref="BaseManifestList" /> class.
		/// </summary>
		/// <param name="assemblyUsed">
		/// 	Path and name of the assembly to be used.
		/// 	This parameter must not be <see langword="null" /> or <see cref="string.Empty" />.
		/// </param>
		/// <remarks>
		/// 	The path used as parameter to make a selection is the base for a next loop which
		/// 	identifies the files to be processed.
		/// </remarks>
		protected BaseManifestList(string assemblyUsed)
		{
			AssemblyUsed = assemblyUsed;
			UpdateAssemblies = true;
			AssembliesCollected = false;
		}

		/// <summary>
		/// 	The list of the identified files to be processed.
		/// </summary>
		public List<FileInfo> IdentifiedFiles
		{
			get { return identifiedFiles; }
		}

		/// <summary>
		/// 	Gets or sets the value identifying the selected master assembly.
		/// </summary>
		/// <value>
		/// 	The path and file name of the selected master assembly.
		/// </value>
		/// <remarks>
		/// 	This value is also a base for the next change process.
		/// </remarks>
		public string AssemblyUsed
		{
			get { return assemblyUsed; }
			set
			{
				if (!assemblyUsed.Equals(value, StringComparison.OrdinalIgnoreCase))
				{
					assemblyUsed = value;
					SearchPath = Path.GetDirectoryName(value);
					RetrieveAssemblyList();
				}
				else
				{
					assemblyUsed = value;
				}
			}
		}

		/// <summary>
		/// 	Gets the number of files to be processed.
		/// </summary>
		/// <value>
		/// 	The number of assemblies to be changed.
		/// </value>
		/// <remarks>
		/// 	Useful for the preperation of a progress bar.
		/// </remarks>
		public int FilesToProcess
		{
			get { return identifiedFiles.Count; }
		}

		/// <summary>
		/// 	Gets or sets a value providing access to the method to be called to indicate progress.
		/// </summary>
		/// <value>
		/// 	An instance of <see cref="NotificationHandler" /> to call in case of progress needs to be indicated.
		/// </value>
		public NotificationHandler ProgressCallback { get; set; }

		/// <summary>
		/// 	Gets or sets a value providing access to the method to be called when errors arise.
		/// </summary>
		/// <value>
		/// 	An instance of <see cref="NotificationHandler" /> to call in case of an error.
		/// </value>
		/// <remarks>
		/// 	If dependent modules should try to recover the must be informed using <see cref="ResultCallback" />.
		/// </remarks>
		public NotificationHandler ErrorCallback { get; set; }

		/// <summary>
		/// 	Gets or sets a value providing access to the method to be called to log notifications.
		/// </summary>
		/// <value>
		/// 	An instance of <see cref="ResultHandler" /> to call for logging.
		/// </value>
		/// <remarks>
		/// 	This delegate is used for logs.
		/// </remarks>
		public ResultHandler ResultCallback { get; set; }

		/// <summary>
		/// 	Gets or sets the path for the selected file.
		/// </summary>
		/// <value>
		/// 	The path for the selected file.
		/// </value>
		/// <remarks>
		/// 	This path is the base for the search of the files to be changed.
		/// </remarks>
		protected string SearchPath
		{
			get { return searchPath; }
			set
			{
				if (!searchPath.Equals(value, StringComparison.OrdinalIgnoreCase))
				{
					UpdateAssemblies = true;
					AssembliesCollected = false;
				}
				else
				{
					UpdateAssemblies = !AssembliesCollected;
				}

				searchPath = value;
			}
		}

		/// <summary>
		/// 	Gets or sets a value indication whether the container has to be updated .
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> if the content needs to be updated;
		/// 	<see langword="false" /> if the container need not be updated.
		/// </value>
		/// <remarks>
		/// 	This property could be used to optimize container content.
		/// </remarks>
		protected bool UpdateAssemblies { get; set; }

		/// <summary>
		/// 	Gets or sets a vlaue indicating that the content is already collected.
		/// </summary>
		/// <value>
		/// 	<see langword="true" /> if the content has already been collected;
		/// 	<see langword="false" /> in case it has not yet been collected.
		/// </value>
		protected bool AssembliesCollected { get; set; }

		/// <summary>
		/// 	Adds a file name to a mapping dictionary.
		/// </summary>
		/// <param name="reasonMapping">
		/// 	The dictionary mapping a reason to a specific file.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		/// <param name="currentFile">
		/// 	The name of the file to be added.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		/// <param name="reason">
		/// 	The reason having to add the file to the mapping.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		protected static void AddAssemblyToDictionary(Dictionary<string, List<string>> reasonMapping, string currentFile, string reason)
		{
			if (!reasonMapping.ContainsKey(reason))
			{
				reasonMapping[reason] = new List<string>();
			}

			reasonMapping[reason].Add(currentFile);
		}

		/// <summary>
		/// 	Retrieves the registered runtime version for a file containing a coclass.
		/// </summary>
		/// <param name="clsid">
		/// 	The coclass to evaluate.
		/// </param>
		/// <returns>
		/// 	The pointer to the registered runtime and its version.
		/// </returns>
		/// <remarks>
		/// 	In case no clsid could be found using CLSID an empty string is returned.
		/// </remarks>
		protected string GetRegisteredRuntimeVersionForClsid(string clsid)
		{
			string registeredVersion;

			using (RegistryKey classKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32))
			{
				registeredVersion = GetRuntimeVersion(classKey, clsid);
				classKey.Close();
			}

			if (string.IsNullOrEmpty(registeredVersion))
			{
				if (Environment.Is64BitProcess)
				{
					using (RegistryKey classKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64))
					{
						registeredVersion = GetRuntimeVersion(classKey, clsid);
						classKey.Close();
					}
				}
			}

			return registeredVersion;
		}

		/// <summary>
		/// 	Calls the <see cref="ProgressCallback" /> to report progress.
		/// </summary>
		/// <param name="message">
		/// 	The message to transfer.
		/// 	This paramter must not be <see langword="null" />.
		/// </param>
		/// <param name="args">
		/// 		Optional arguments to merge into the message.
		/// 	If no arguments shall be used use <c>null</c> as value or do not submit this parameter.
		/// </param>
		protected void ReportProgress(string message, params object[] args)
		{
			var content = message;
			if (args != null && args.Length > 0)
			{
				content = string.Format(message, args);
			}

			ProgressCallback?.Invoke(content);
		}

		/// <summary>
		/// 	Calls the <see cref="ErrorCallback" /> to report errors.
		/// </summary>
		/// <param name="message">
		/// 	The message to transfer.
		/// 	This paramter must not be <see langword="null" />.
		/// </param>
		/// <param name="args">
		/// 		Optional arguments to merge into the message.
		/// 	If no arguments shall be used use <c>null</c> as value or do not submit this parameter.
		/// </param>
		protected void ReportError(string message, params object[] args)
		{
			var content = message;

			if (args != null && args.Length > 0)
			{
				content = string.Format(message, args);
			}

            ErrorCallback?.Invoke(content);
	        ReportResult(content, ResultType.Error);
		}

		/// <summary>
		/// 	Calls the <see cref="ResultCallback" /> to enable logging.
		/// </summary>
		/// <param name="message">
		/// 	The message to transfer.
		/// 	This paramter must not be <see langword="null" />.
		/// </param>
		/// <param name="type">
		/// 	The type to log.
		/// </param>
		protected void ReportResult(string message, ResultType type)
		{
			ResultCallback?.Invoke(message, type);
		}

		/// <summary>
		/// 	Calls the <see cref="ResultCallback" /> to log error results.
		/// </summary>
		/// <param name="message">
		/// 	The message to transfer.
		/// 	This paramter must not be <see langword="null" />.
		/// </param>
		/// <param name="args">
		/// 		Optional arguments to merge into the message.
		/// 	If no arguments shall be used use <c>null</c> as value or do not submit this parameter.
		/// </param>
		protected void ReportErrorResult(string message, params object[] args)
		{
			var content = message;
			if (args != null && args.Length > 0)
			{
				content = string.Format(message, args);
			}

			ReportResult(content, ResultType.Error);
		}

		/// <summary>
		/// 	Calls the <see cref="ResultCallback" /> to log warnings.
		/// </summary>
		/// <param name="message">
		/// 	The message to transfer.
		/// 	This paramter must not be <see langword="null" />.
		/// </param>
		/// <param name="args">
		/// 		Optional arguments to merge into the message.
		/// 	If no arguments shall be used use <c>null</c> as value or do not submit this parameter.
		/// </param>
		protected void ReportWarningResult(string message, params object[] args)
		{
			var content = message;
			if (args != null && args.Length > 0)
			{
				content = string.Format(message, args);
			}

			ReportResult(content, ResultType.Warning);
		}

		/// <summary>
		/// 	Calls the <see cref="ResultCallback" /> to log successful results.
		/// </summary>
		/// <param name="message">
		/// 	The message to transfer.
		/// 	This paramter must not be <see langword="null" />.
		/// </param>
		/// <param name="args">
		/// 		Optional arguments to merge into the message.
		/// 	If no arguments shall be used use <c>null</c> as value or do not submit this parameter.
		/// </param>
		protected void ReportResult(string message, params object[] args)
		{
			var content = message;

			if (args != null && args.Length > 0)
			{
				content = string.Format(message, args);
			}

			ReportResult(content, ResultType.Info);
		}

		private void RetrieveAssemblyList()
		{
			if (UpdateAssemblies)
			{
				identifiedFiles = new List<FileInfo>();

				var master = new FileInfo(assemblyUsed);
				if (master.Exists)
				{
				    if (master.DirectoryName != null)
				    {
				        var parentDirectory = new DirectoryInfo(master.DirectoryName);
				        identifiedFiles.AddRange(parentDirectory.GetFiles("*.dll", SearchOption.AllDirectories));
				    }

				    identifiedFiles =
							identifiedFiles.FindAll(
								fileInfo =>
								{
									if (fileInfo == null)
									{
										throw new ArgumentNullException("fileInfo");
									}

									return fileInfo.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase);
								});
				}
			}
		}

		private string GetRuntimeVersion(RegistryKey currentView, string clsid)
		{
			string registeredVersion = null;

			if (currentView != null)
			{
				using (var clsidKey = currentView.OpenSubKey("CLSID"))
				{
					if (clsidKey != null & !string.IsNullOrEmpty(clsid))
					{
						using (var assemblyKey = clsidKey.OpenSubKey(clsid))
						{
							if (assemblyKey != null)
							{
								using (var serverKey = assemblyKey.OpenSubKey("InprocServer32"))
								{
									if (serverKey != null)
									{
										var version = serverKey.GetValue("RuntimeVersion");
										if (version != null)
										{
											registeredVersion = version as string;
										}

										serverKey.Close();
									}
								}

								assemblyKey.Close();
							}
						}

						clsidKey.Close();
					}
				}
			}

			return registeredVersion;
		}
	}
}
