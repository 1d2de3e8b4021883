/*
 * Data-free marker attribute, limited to one use per property.
 */
using System;

namespace ToolControlSystem.Wcf
{
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
  public class IsDbNullable : Attribute { }
}
