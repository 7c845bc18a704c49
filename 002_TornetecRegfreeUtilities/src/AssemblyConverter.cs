namespace Tornetec.Regfree.Utilities
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;
	using Microsoft.Manifest;
	using Properties;

	/// <summary>
	/// 	Provides methods to convert a byte array to a assembly instance.
	/// </summary>
	/// <remarks>
	/// 	<para>
	/// 		This is a central enabling point to avoid the need of providing these methods
	/// 		in multiple classes.
	/// 	</para>
	/// 	<para>
	/// 		In addition this single class encapsulates the necessary functionality
	/// 		to enable us to easily check the behaviour of different .NET versions.
	/// 	</para>
	/// 	<para>
	/// 		Last but not least this approach facilitates experiments with different
	/// 		implementations of the underlying XmlSerializer.
	/// 	</para>
	/// </remarks>
	public class AssemblyConverter
	{
		private static readonly XmlSerializer ManifestSerializer = new XmlSerializer(typeof(assembly));
		private static readonly UTF8Encoding ManifestEncoding = new UTF8Encoding();

		/// <summary>
		/// 	Converts a byte buffer to an <cref see="assembly" /> instance.
		/// </summary>
		/// <param name="manifestRessource">
		/// 	The byte array to be converted.
		/// 	This parameter may be <see langword="null" />; in this case the method will
		/// 	return <see langword="null" />.
		/// </param>
		/// <returns>
		/// 	The byte array has been successfully converted; in this case the
		/// 	<paramref name="manifestRessource" /> has been deserialized to an instance
		/// 	of type <cref>assembly</cref> and this instance is provided as result.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// 	An error occurred during serialization. The original exception is available
		/// 	using the Exception.InnerException property.
		/// </exception>
		public static assembly FromByteArray(byte[] manifestRessource)
		{
			assembly result = null;

			if (manifestRessource != null)
			{
				var serializedManifest = new MemoryStream(manifestRessource);
				result = ManifestSerializer.Deserialize(serializedManifest) as assembly;
			}

			return result;
		}

		/// <summary>
		/// 	Converts a <cref see="assembly" /> to a byte buffer.
		/// </summary>
		/// <param name="currentAssembly">
		/// 	The instance to be serialized to a byte buffer.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		/// <returns>
		/// 	The <paramref name="currentAssembly" /> has been successfully serialized;
		/// 	in this case the result contains the serialized version of the assembly
		/// 	as byte buffer.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// 	An error occurred during serialization. The original exception is available
		/// 	using the Exception.InnerException property.
		/// </exception>
		public static byte[] ToByteArray(assembly currentAssembly)
		{
			byte[] result;

			var serializedContent = new MemoryStream();
			using (var xmlWriter = new XmlTextWriter(serializedContent, ManifestEncoding))
			{
				ManifestSerializer.Serialize(xmlWriter, currentAssembly);
				result = serializedContent.ToArray();
			}

			return result;
		}

		/// <summary>
		/// 	Tries to convert a byte buffer to an <cref see="assembly" /> instance.
		/// </summary>
		/// <param name="currentManifest">
		/// 	The byte array to be converted.
		/// 	This parameter may be <see langword="null" />; in this case the method will
		/// 	return <see langword="null" />.
		/// </param>
		/// <param name="errorReason">
		/// 	Provides the reason of the error in human readable form if the result is
		/// 	<see langword="null" />.
		/// </param>
		/// <returns>
		/// 	The byte array has been successfully converted; in this case the
		/// 	<paramref name="currentManifest" /> has been deserialized to an instance
		/// 	of type <cref>assembly</cref> and this instance is provided as result.
		/// </returns>
		public static assembly TryFromByteArray(byte[] currentManifest, out string errorReason)
		{
			assembly result = null;

			errorReason = Resources.ErrorNoManifestFound;
			if (currentManifest != null)
			{
				try
				{
					result = FromByteArray(currentManifest);
				}
				catch (InvalidOperationException exception)
				{
					errorReason = exception.Message;
				}
				catch (XmlException exception)
				{
					errorReason = exception.Message;
				}
			}

			return result;
		}

		/// <summary>
		/// 	Converts a <cref see="assembly" /> to a byte buffer.
		/// </summary>
		/// <param name="currentAssembly">
		/// 	The instance to be serialized to a byte buffer.
		/// 	This parameter may be <see langword="null" />; in this case the method will
		/// 	return <see langword="null" />.
		/// </param>
		/// <param name="errorReason">
		/// 	Provides the reason of the error in human readable form if the result is
		/// 	<see langword="null" />.
		/// </param>
		/// <returns>
		/// 	The <paramref name="currentAssembly" /> has been successfully serialized;
		/// 	in this case the result contains the serialized version of the assembly
		/// 	as byte buffer.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// 	An error occurred during serialization. The original exception is available
		/// 	using the Exception.InnerException property.
		/// </exception>
		public static byte[] TryToByteArray(assembly currentAssembly, out string errorReason)
		{
			byte[] result = null;

			errorReason = string.Empty;
			if (currentAssembly != null)
			{
				try
				{
					result = ToByteArray(currentAssembly);
				}
				catch (InvalidOperationException exception)
				{
					errorReason = exception.Message;
				}
				catch (XmlException exception)
				{
					errorReason = exception.Message;
				}
			}
			else
			{
				errorReason = Resources.ErrorNoManifestFound;
			}

			return result;
		}

		/// <summary>
		/// 	Writes an instance of <cref>assembly</cref> into a file.
		/// </summary>
		/// <param name="fileName">
		/// 	The name of the file to be created.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		/// <param name="assembly">
		/// 	The instance of <cref>assembly</cref> to be serialized to file.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		/// <exception cref="System.InvalidOperationException">
		/// 	An error occurred during serialization. The original exception is available
		/// 	using the Exception.InnerException property.
		/// </exception>
		/// <exception cref="System.UnauthorizedAccessException">
		/// 	The file in the path is marked read-only.
		/// </exception>
		public static void ToFile(string fileName, assembly assembly)
		{
			using (var xmlWriter = new XmlTextWriter(fileName, ManifestEncoding))
			{
				xmlWriter.Formatting = Formatting.Indented;
				xmlWriter.Indentation = 2;
				xmlWriter.IndentChar = ' ';
				ManifestSerializer.Serialize(xmlWriter, assembly);
			}
		}

		/// <summary>
		/// 	Reads the deserialized content of a manifest file.
		/// </summary>
		/// <param name="filePath">
		/// 	The name and path of the file which contains the manifest to be valdiated.
		/// 	This parameter must not be <see langword="null" /> and specify an existing file.
		/// </param>
		/// <returns>
		/// 	The file is successfully deserialized; in this case.
		/// 	the result contains the manifest.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// 	An error occurred during serialization. The original exception is available
		/// 	using the Exception.InnerException property.
		/// </exception>
		public static assembly FromFile(string filePath)
		{
			assembly result;

			var xmlSource = new StreamReader(filePath, true);
			using (xmlSource)
			{
				result = (assembly)ManifestSerializer.Deserialize(xmlSource);
			}

			return result;
		}

		/// <summary>
		/// 	Tries to deserialize the content of a manifest file.
		/// </summary>
		/// <param name="filePath">
		/// 	The name and path of the file which contains the manifest to be valdiated.
		/// 	This parameter must not be <see langword="null" /> and specify an existing file.
		/// </param>
		/// <param name="errorReason">
		/// 	Provides the reason of the error in human readable form if the result is
		/// 	<see langword="null" />.
		/// </param>
		/// <returns>
		/// 	The file is successfully deserialized; in this case.
		/// 	the result contains the manifest.
		/// </returns>
		public static assembly TryFromFile(string filePath, out string errorReason)
		{
			assembly result = null;

			errorReason = Resources.ErrorNoManifestFound;

		    try
		    {
                result = FromFile(filePath);
            }
		    catch (InvalidOperationException exception)
		    {
		        errorReason = exception.Message;
		    }
		    catch (XmlException exception)
		    {
		        errorReason = exception.Message;
		    }

			return result;
		}

		/// <summary>
		/// 	Tries to write an instance of <cref>assembly</cref> into a file.
		/// </summary>
		/// <param name="fileName">
		/// 	The name of the file to be created.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		/// <param name="currentAssembly">
		/// 	The instance of <cref>assembly</cref> to be serialized to file.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		/// <param name="errorReason">
		/// 	Provides the reason of the error in human readable form if the result is
		/// 	<see langword="false" />.
		/// </param>
		/// <returns>
		/// 	The <paramref name="currentAssembly" />has been successfully serialized to a file;
		/// 	in this case the result contains <see langword="true" />.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// 	An error occurred during serialization. The original exception is available
		/// 	using the Exception.InnerException property.
		/// </exception>
		public static bool TryToFile(string fileName, assembly currentAssembly, out string errorReason)
		{
			var result = false;
			errorReason = Resources.ErrorNoManifestFound;
			if (currentAssembly != null)
			{
				try
				{
					ToFile(fileName, currentAssembly);
				    errorReason = string.Empty;
				    result = true;
				}
				catch (InvalidOperationException exception)
				{
					errorReason = exception.Message;
				}
				catch (XmlException exception)
				{
					errorReason = exception.Message;
				}
				catch (UnauthorizedAccessException exception)
				{
					errorReason = exception.Message;
				}
			}
			return result;
		}

		/// <summary>
		/// 	Converts an <cref see="assembly" /> to its string based equivalent.
		/// </summary>
		/// <param name="currentAssembly">
		/// 	The instance to be serialized to a string.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		/// <returns>
		/// 	The <paramref name="currentAssembly" /> has been successfully serialized;
		/// 	in this case the result contains the serialized version of the assembly
		/// 	as a string.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// 	An error occurred during serialization. The original exception is available
		/// 	using the Exception.InnerException property.
		/// </exception>
		public static string ToString(assembly currentAssembly)
		{
			string result;

			var serializedContent = new MemoryStream();
			using (var xmlWriter = new XmlTextWriter(serializedContent, ManifestEncoding))
			{
				xmlWriter.Formatting = Formatting.Indented;
				xmlWriter.Indentation = 2;
				xmlWriter.IndentChar = ' ';
				ManifestSerializer.Serialize(xmlWriter, currentAssembly);
				var encodedContent = serializedContent.ToArray();
				result = ManifestEncoding.GetString(encodedContent);
			}

			return result;
		}

		/// <summary>
		/// 	Converts a string to an <cref see="assembly" /> instance.
		/// </summary>
		/// <param name="currentManifest">
		/// 	The string to be converted.
		/// 	This parameter must not be <see langword="null" />.
		/// </param>
		/// <returns>
		/// 	The string has been successfully converted; in this case the
		/// 	<paramref name="currentManifest" /> has been deserialized to an instance
		/// 	of type <cref>assembly</cref> and this instance is provided as result.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// 	An error occurred during serialization. The original exception is available
		/// 	using the Exception.InnerException property.
		/// </exception>
		public static assembly FromString(string currentManifest)
		{
			assembly result;

			var manifestSerializer = new XmlSerializer(typeof(assembly));
			var serializedManifest = new StringReader(currentManifest);
			using (serializedManifest)
			{
				result = (assembly)manifestSerializer.Deserialize(serializedManifest);
			}

			return result;
		}

		/// <summary>
		/// 	Tries to convert a string to an <cref see="assembly" /> instance.
		/// </summary>
		/// <param name="currentManifest">
		/// 	The string to be converted.
		/// 	This parameter must no be <see langword="null" />.
		/// </param>
		/// <param name="errorReason">
		/// 	Provides the reason of the error in human readable form if the result is
		/// 	<see langword="null" />.
		/// </param>
		/// <returns>
		/// 	The string has been successfully converted; in this case the
		/// 	<paramref name="currentManifest" /> has been deserialized to an instance
		/// 	of type <cref>assembly</cref> and this instance is provided as result.
		/// </returns>
		public static assembly TryFromString(string currentManifest, out string errorReason)
		{
			assembly result = null;

			errorReason = Resources.ErrorNoManifestFound;
			if (currentManifest != null)
			{
				try
				{
					result = FromString(currentManifest);
				}
				catch (InvalidOperationException exception)
				{
					errorReason = exception.Message;
				}
				catch (XmlException exception)
				{
					errorReason = exception.Message;
				}
			}

			return result;
		}

		/// <summary>
		/// 	Tries to convert an <cref>assembly </cref> to its string based equivalent.
		/// </summary>
		/// <param name="currentAssembly">
		/// 	The instance to be serialized to a string.
		/// 	This parameter must no be <see langword="null" />.
		/// </param>
		/// <param name="errorReason">
		/// 	Provides the reason of the error in human readable form if the result is
		/// 	<see langword="null" />.
		/// </param>
		/// <returns>
		/// 	The <paramref name="currentAssembly" /> has been successfully serialized;
		/// 	in this case the result contains the serialized version of the assembly
		/// 	as a string.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">
		/// 	An error occurred during serialization. The original exception is available
		/// 	using the Exception.InnerException property.
		/// </exception>
		public static string TryToString(assembly currentAssembly, out string errorReason)
		{
			string result = null;

			errorReason = Resources.ErrorNoManifestFound;
			if (currentAssembly != null)
			{
				try
				{
					result = ToString(currentAssembly);
				}
				catch (InvalidOperationException exception)
				{
					errorReason = exception.Message;
				}
				catch (XmlException exception)
				{
					errorReason = exception.Message;
				}
			}

			return result;
		}

        /// <summary>
        /// Formats an XML manifest with corresponding indents.
        /// </summary>
        /// <param name="xmlContents">The xml contents to be stored in a manifest.</param>
        public static string FormatManifest(string xmlContents)
        {
            string result;

            var memoryStream = new MemoryStream();
            var xmlDoc = new System.Xml.XmlDocument();

            var xmlWriter = new System.Xml.XmlTextWriter(memoryStream, Encoding.Unicode) { Formatting = Formatting.Indented };

            xmlDoc.LoadXml(xmlContents);
            xmlDoc.WriteContentTo(xmlWriter);
            xmlWriter.Flush();
            memoryStream.Flush();

            // Have to rewind the MemoryStream in order to read its contents.
            memoryStream.Position = 0;

            // Read MemoryStream contents into a StreamReader.
            var sr = new StreamReader(memoryStream);

            // Extract the text from the StreamReader.
            result = sr.ReadToEnd();

            return result;
        }
    }
}
