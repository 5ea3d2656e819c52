/*
 * Gives family validators shared defaults and helpers. Subclasses supply Name, Category and
 * Validate, and can override Priority, ApplicableDivisions or ApplicableCategories to change where
 * they apply. A caller can use AppliesTo to filter validators by built-in category before it calls
 * Validate. Inside Validate, a subclass can get the FamilyManager, look up parameters by name and
 * turn each failed check into a RuleViolation through Error, Warning or CreateViolation.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Базовый класс для валидаторов с общими методами.
    /// </summary>
    public abstract class BaseValidator : IFamilyValidator
    {
        public abstract string Name { get; }
        public abstract string Category { get; }

        public abstract IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo);

        public virtual int Priority => 100;

        public virtual MepDivision[] ApplicableDivisions => new[] { MepDivision.All };

        /// <summary>
        /// Null means no category filter, so AppliesTo returns true for every category; a non-null
        /// set limits the validator to its members.
        /// </summary>
        protected virtual HashSet<BuiltInCategory> ApplicableCategories => null;

        public virtual bool AppliesTo(BuiltInCategory category)
        {
            return ApplicableCategories == null || ApplicableCategories.Contains(category);
        }

        /// <summary>
        /// Создать нарушение.
        /// </summary>
        protected RuleViolation CreateViolation(
            string ruleId,
            string ruleName,
            string description,
            ViolationSeverity severity = ViolationSeverity.Error,
            string details = null,
            string expected = null,
            string actual = null)
        {
            // Category comes from the overriding validator, so every violation is tagged with that
            // validator's category without callers passing it.
            return new RuleViolation(ruleId, ruleName, Category, description, severity, details, expected, actual);
        }

        /// <summary>
        /// Создать нарушение с severity Error.
        /// </summary>
        protected RuleViolation Error(string ruleId, string ruleName, string description, string details = null)
        {
            return CreateViolation(ruleId, ruleName, description, ViolationSeverity.Error, details);
        }

        /// <summary>
        /// Создать нарушение с severity Warning.
        /// </summary>
        protected RuleViolation Warning(string ruleId, string ruleName, string description, string details = null)
        {
            return CreateViolation(ruleId, ruleName, description, ViolationSeverity.Warning, details);
        }

        /// <summary>
        /// Получить FamilyManager документа.
        /// </summary>
        protected FamilyManager GetFamilyManager(Document familyDoc)
        {
            // Returns null for a project document. GetParameter and HasSharedParameter dereference
            // fm, so callers check this result first.
            if (!familyDoc.IsFamilyDocument)
                return null;
            return familyDoc.FamilyManager;
        }

        /// <summary>
        /// Найти параметр семейства по имени.
        /// </summary>
        protected FamilyParameter GetParameter(FamilyManager fm, string paramName)
        {
            // A linear scan with an exact, case-sensitive name match. The first match wins, and
            // null means no parameter has that name.
            foreach (FamilyParameter fp in fm.Parameters)
            {
                if (fp.Definition.Name == paramName)
                    return fp;
            }
            return null;
        }

        /// <summary>
        /// Проверить наличие общего параметра.
        /// </summary>
        protected bool HasSharedParameter(FamilyManager fm, string paramName)
        {
            var param = GetParameter(fm, paramName);
            // False both when the parameter is missing and when it exists but is not shared.
            return param != null && param.IsShared;
        }
    }
}
