/*
 * Base for models that report validation errors per property. Derived classes fill _modelErrors
 * keyed by property name and call OnErrorsChanged, and readers query HasErrors and GetErrors.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace torneTec.SetupGen.MasterSetup.Helper.Validation
{
    public class ValidationBase
    {   
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// HasErrors counts keys, not errors, so a property with an empty list still counts as
        /// failing; remove the key to clear it. The concurrent dictionary tolerates writes from
        /// several threads.
        /// </summary>
        protected readonly ConcurrentDictionary<string, List<ValidationResult>> _modelErrors =
            new ConcurrentDictionary<string, List<ValidationResult>>();

        /// <summary>
        /// Notifies about changes for a property.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        protected void OnErrorsChanged([CallerMemberName] string propertyName = null)
        {
            if (ErrorsChanged != null)
            {
                ErrorsChanged.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// Indicates if the model has errors
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _modelErrors.Count > 0;
            }
        }

        /// <summary>
        /// Returns error objects for misbehaving properties within the model
        /// </summary>
        /// <param name="propertyName">Name of the property to get errors for.</param>
        /// <returns></returns>
        public IEnumerable GetErrors([CallerMemberName] string propertyName = null)
        {
            // Returns null, not an empty sequence, for a null or empty name and for a property
            // without an entry. When called from a property without an argument, the caller's
            // member name is used.
            List<ValidationResult> errors = null;
            if (!String.IsNullOrEmpty(propertyName))
            {
                _modelErrors.TryGetValue(propertyName, out errors);
            }
            return errors;
        }
    }
}
