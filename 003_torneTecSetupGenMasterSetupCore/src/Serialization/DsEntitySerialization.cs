using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using torneTec.SetupGen.MasterSetup.Helper.Errors;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Core.Serialization
{
  public static class DsEntitySerialization
  {
    /// <summary>
    /// Writes obj as indented UTF-8 XML with DataContractSerializer. The previous file is kept as
    /// file + ".bak". On any failure, the backup is copied back over the file, the error count is
    /// raised, and false is returned; no exception escapes.
    /// </summary>
    public static bool SerializeEntity<T>(string file, object obj)
    {
      // back up the existing file before altering it
      string backupfile = file + ".bak";

      bool result = true;
      bool fileTruncated = false;

      try
      {
        // Clears a read-only flag on the old backup so the overwrite copy below does not fail.
        if (File.Exists(backupfile))
        {
          // only existing files can be set attributes to normal
          File.SetAttributes(backupfile, FileAttributes.Normal);
        }

        if (File.Exists(file))
        {
          File.Copy(file, backupfile, true);
        }

        using (var stream = new FileStream(file, FileMode.Create))
        {
          fileTruncated = true;
          XmlWriterSettings settings = new XmlWriterSettings
          {
            Indent = true,
            Encoding = Encoding.UTF8
          };

          using (var writer = XmlWriter.Create(stream, settings))
          {
            var serializer = new DataContractSerializer(typeof(T));
            serializer.WriteObject(writer, obj);
          }
        }
      }
      catch (Exception ex)
      {
        // Once FileMode.Create has truncated the file, restoring from the backup recovers the
        // previous contents; a failed backup leaves the file untouched.
        if (fileTruncated && File.Exists(backupfile))
        {
          // change read only attribute set
          File.SetAttributes(file, FileAttributes.Normal);
          File.SetAttributes(backupfile, FileAttributes.Normal);
          File.Copy(backupfile, file, true);
        }

        DsErrorState.IncrementErrorCount();
        result = false;

        Logger.Instance.LogErrorMessage("Could not serialize entity data to: <" + file + ">. <" + ex.Message + ">");
        Logger.Instance.LogErrorMessage("Reason <" + ex.StackTrace + ">");
      }

      return result;
    }

    /// <summary>
    /// Throws FileNotFoundException for a missing file. Deserialization errors propagate to the
    /// caller.
    /// </summary>
    public static T DeSerializeEntity<T>(string file)
    {
      if (!File.Exists(file))
      {
        throw new FileNotFoundException("Session file not found: <" + file + ">");
      }

      Logger.Instance.LogTraceMessage("reading data of: <{0}>", file);

      var serializer = new DataContractSerializer(typeof(T));

      FileStream fs = new FileStream(file, FileMode.Open);

      // Default quotas apply, so very large documents may be rejected by the reader.
      XmlDictionaryReader reader =
      XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas());

      //Deserialize the data and read it from the instance.
      T documentData = (T)serializer.ReadObject(reader);

      // These closes are not in a finally block, so if ReadObject throws, the stream stays open
      // until it is finalized.
      reader.Close();
      fs.Close();

      return documentData;
    }
  }
}
