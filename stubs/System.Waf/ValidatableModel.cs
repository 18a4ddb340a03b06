// Stand-in for System.Waf's ValidatableModel (the package is not served here): DataAnnotations
// validation of one property at a time.
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace System.Waf.Foundation
{
    /// <summary>
    /// Keeps the errors of each validated property; HasErrors tells whether any property holds one.
    /// </summary>
    public abstract class ValidatableModel : Model
    {
        private readonly Dictionary<string, List<ValidationResult>> errors = new Dictionary<string, List<ValidationResult>>();

        public bool HasErrors
        {
            get { return errors.Values.Any(e => e.Count > 0); }
        }

        /// <summary>
        /// Checks the value against the attributes of the named property and keeps its errors;
        /// true when the value is valid.
        /// </summary>
        protected bool ValidateProperty(object value, string propertyName)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results);
            errors[propertyName] = results;
            return results.Count == 0;
        }
    }
}
