using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Tornetec.Regfree.Utilities
{
    /// <summary>
    /// Validates a manifest against the assemblymanifest schema.
    /// </summary>
    public class ManifestValidator
    {
        private System.Text.StringBuilder errorMessage = new System.Text.StringBuilder();

        /// <summary>
        /// Handles validation errors and appends the error messages.
        /// </summary>
        /// <param name="sender">sender object.</param>
        /// <param name="args">Error event arguments.</param>
        public void ValidationHandler(object sender, ValidationEventArgs args)
        {
            if (args.Severity == XmlSeverityType.Warning)
            {
                errorMessage.AppendFormat(Utilities.Properties.Resources.ManifestValidatorWarning, args.Message);
            }
            else if (args.Severity == XmlSeverityType.Error)
            {
                errorMessage.AppendFormat(Utilities.Properties.Resources.ManifestValidatorError, args.Message);
            }
        }

        /// <summary>
        /// Validate a manifest agains the manifest schema.
        /// </summary>
        /// <param name="currentManifest">The content of the manifest.</param>
        /// <param name="errors">The error. If there are no errors, the target will be <see cref="string.Empty"/>.</param>
        /// <returns>
        /// <c>false</c> if the manifest has been validated against at least one schema, otherwise <c>true</c>.
        /// </returns>
        public bool Validate(string currentManifest, out string errors)
        {
            return Validate(currentManifest, 
                new[] {
                    Tornetec.Regfree.Utilities.Properties.Resources.assemblymanifest_v1, 
                    Tornetec.Regfree.Utilities.Properties.Resources.assemblymanifest_v2,
                    Tornetec.Regfree.Utilities.Properties.Resources.assemblymanifest_v3 }, 
                out errors);
        }

        /// <summary>
        /// Validate a manifest agains the manifest schema.
        /// </summary>
        /// <param name="currentManifest">The content of the manifest.</param>
        /// <param name="schemas">The schemas to validate against.</param>
        /// <param name="errors">The error. If there are no errors, the target will be <see cref="string.Empty"/>.</param>
        /// <returns>
        /// <c>false</c> if the manifest has been validated against at least one schema, otherwise <c>true</c>.
        /// </returns>
        public bool Validate(string currentManifest, string[] schemas, out string errors)
        {
            bool validationFailed = true;

            errors = string.Empty;

            errorMessage = new System.Text.StringBuilder();

            StringReader xmlStringReader = new StringReader(currentManifest);

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlStringReader);

            // There are multiple schema versions available which use different XML namespaces 
            foreach (var schema in schemas)
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                XmlSchema s = XmlSchema.Read(new StringReader(schema), ValidationHandler);
                schemaSet.Add(s);

                doc.Schemas = schemaSet;

                try
                {
                    doc.Validate(ValidationHandler);
                    // a schema that does not declare the root element leaves it unvalidated
                    if (doc.DocumentElement.SchemaInfo.Validity == XmlSchemaValidity.Valid)
                    {
                        validationFailed = false;
                    }
                }
                catch (XmlSchemaValidationException e)
                {
                    errors = e.ToString();
                }
            }

            if (validationFailed)
            {
                errors += errorMessage.ToString();
            }

            return validationFailed;
        }
    }
}
