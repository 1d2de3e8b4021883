/*
 * Marker attribute without data, usable once on each property.
 */
using System;

namespace ToolControlSystem.Wcf
{
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
  public class ExcludeFromUpdateTest : Attribute { }
}
