/*
 * Kinds of validation error, shown through a localizing type converter.
 */
using System.ComponentModel;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum ValidationErrorTypes
    {
        NotUnique = 0,
        InvalidData,
        IllegalValue,
        ExpectedRecordNotFound,
        BusinessRule,
        DependencyFailure,
        InUse,
        Inconsistency,
        InvalidField,
        InvalidFormat,
        InvalidTransaction,
        NameChange,
        NotAuthorized,
        PrimaryKeyNotFound,
        SERVICE_ASSIGNED,
        /// <summary>
        /// The last four names are aliases sharing the values of NotUnique, InvalidData,
        /// IllegalValue and ExpectedRecordNotFound, so each pair compares equal.
        /// </summary>
        Duplicate = NotUnique,
        BadData = InvalidData,
        Invalid = IllegalValue,
        NotFound = ExpectedRecordNotFound,
    }
}
