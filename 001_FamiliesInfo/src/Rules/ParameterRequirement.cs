namespace FamiliesInfo.Rules
{
    /// <summary>
    /// Represents a parameter requirement for validation rules.
    /// Specifies what parameter should exist and optionally its allowed values.
    /// </summary>
    public class ParameterRequirement
    {
        /// <summary>
        /// Gets the name of the required parameter.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets whether the parameter must exist.
        /// If true, the parameter is required. If false, it's optional.
        /// </summary>
        public bool IsRequired { get; }

        /// <summary>
        /// Gets whether the parameter must have a non-empty value.
        /// </summary>
        public bool MustHaveValue { get; }

        /// <summary>
        /// Gets the allowed values for this parameter.
        /// Separated by "|" character, or null if no constraint.
        /// </summary>
        public string? AllowedValues { get; }

        /// <summary>
        /// Initializes a new instance of the ParameterRequirement class.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="isRequired">Whether parameter must exist</param>
        /// <param name="mustHaveValue">Whether parameter must have a non-empty value</param>
        /// <param name="allowedValues">Allowed values separated by "|", or null</param>
        public ParameterRequirement(
            string name,
            bool isRequired,
            bool mustHaveValue,
            string? allowedValues = null)
        {
            // Stored as given; null or empty names are not rejected here.
            Name = name;
            IsRequired = isRequired;
            // Independent of IsRequired, so any combination of the two flags is accepted.
            MustHaveValue = mustHaveValue;
            // Kept as the raw "|"-separated text, such as "Yes|No" for two values. Null means no
            // constraint, and no splitting or trimming happens here.
            AllowedValues = allowedValues;
        }
    }
}
