/*
 * Describes one failed validation check on an item, carried over the wire as a data contract and
 * turned into log, display, short and type-and-value strings. The constructors cover a general
 * error, a shortcut that fills in the field and value, and two uniqueness variants that fix the
 * type to NotUnique and record the owner that already holds the value. LogInfo and
 * GetNotUniqueInfoString add owner detail only for NotUnique errors, plus the collision kind when
 * the field is Tag. The display and type-and-value strings get enum text from TypeDescriptor
 * converters, so the wording depends on the converters on those enum types.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem
{
  [DataContract]
  public class ValidationError
  {
    private ValidationError()
    {
    }

    public ValidationError(int itemId, ValidationErrorTypes type, FieldTypes field, string violationValue, string details = null)
    {
      ItemId = itemId;
      Type = type;
      Field = field;
      Details = details;
      ViolationValue = violationValue;
    }

    /// <summary>
    /// Field becomes GeneralMember and the violation value an empty string, so LogInfo ends with
    /// "value " and nothing after it.
    /// </summary>
    public ValidationError(int itemId, ValidationErrorTypes type)
      : this(itemId, type, FieldTypes.GeneralMember, string.Empty)
    {
    }

    /*!!!  type must have a [TypeConverter(typeof(TypeEnumConverter))] to be converted properly  !!!*/
    public ValidationError(int itemId, FieldTypes field, int uniqueOwnerId, string violationValue, string details = null)
    {
      ItemId = itemId;
      Type = ValidationErrorTypes.NotUnique;
      Field = field;
      UniqueOwnerId = uniqueOwnerId;
      ViolationValue = violationValue;
      Details = details;
    }

    /// <summary>
    /// Type and Field are fixed to NotUnique and Tag, so IsTagCollision is true for every object
    /// built here.
    /// </summary>
    public ValidationError(int itemId, TagCollisionTypes collisionType, int uniqueOwnerId, string violationValue)
    {
      ItemId = itemId;
      Type = ValidationErrorTypes.NotUnique;
      Field = FieldTypes.Tag;
      TagCollisionType = collisionType;
      UniqueOwnerId = uniqueOwnerId;
      ViolationValue = violationValue;
    }

    [DataMember]
    public ValidationErrorTypes Type { get; set; }

    [DataMember]
    public FieldTypes Field { get; set; }

    [DataMember]
    public string Details { get; set; }

    [DataMember]
    public int ItemId { get; set; }

    [DataMember]
    public int UniqueOwnerId { get; set; }

    [DataMember]
    public string ViolationValue { get; set; }

    [DataMember]
    public TagCollisionTypes TagCollisionType { get; set; }

    /// <summary>
    /// Both LogInfo and GetNotUniqueInfoString test this before the plain NotUnique case, so tag
    /// collisions get the collision kind as well as the owner.
    /// </summary>
    private bool IsTagCollision => Type == ValidationErrorTypes.NotUnique && Field == FieldTypes.Tag;

    public string LogInfo()
    {
      var notUniqueList = new List<string>();

      if (IsTagCollision)
      {
        notUniqueList.Add($"tagCollision={TagCollisionType}");
      }

      if (Type == ValidationErrorTypes.NotUnique)
      {
        notUniqueList.Add($"owner={UniqueOwnerId}");
      }
      var notUnique = string.Join(" ", notUniqueList);

      // For ItemId 5, NotUnique, Tag, collision kind K, owner 9 and value "a", this gives
      // "ItemId=5 NotUnique Tag tagCollision=K owner=9 {Details} value a"; a null Details leaves
      // two spaces.
      return $"{nameof(ItemId)}={ItemId} {Type} {Field} {notUnique} {Details} value {ViolationValue}";
    }

    public string GetNotUniqueInfoString()
    {
      if (IsTagCollision)
      {
        // With collision kind K and owner 9 this yields "(K=9)", while a non-tag NotUnique error
        // yields "(9)".
        return $"({TagCollisionType}={UniqueOwnerId})";
      }

      if (Type == ValidationErrorTypes.NotUnique)
      {
        return $"({this.UniqueOwnerId})";
      }

      return string.Empty;
    }

    public string ToDisplayString()
    {
      // The Details line appears only when Details is non-empty, and the error code shows the
      // numeric field, the numeric type and the item id, as in "(3/1/5)".
      return $"{TypeDescriptor.GetConverter(typeof(FieldTypes)).ConvertToString(Field)} ({ViolationValue}): {TypeDescriptor.GetConverter(typeof(ValidationErrorTypes)).ConvertToString(Type)}{GetNotUniqueInfoString()}\n{(string.IsNullOrEmpty(Details) ? string.Empty : "   " + Details + "\n")}   {LocalizedText.GUIStrings.ErrorCode} ({(int)Field}/{(int)Type}/{ItemId})";
    }

    public string ToShortString()
    {
      return $"F={Field};T={Type};V={ViolationValue};I={ItemId}";
    }
    public string TypeAndValueOnlyString()
    {
      return TypeDescriptor.GetConverter(typeof(ValidationErrorTypes)).ConvertToString(Type) + ": " + ViolationValue;
    }
  }
}
