/*
 * Defines a serializable data-contract record that pairs one Permissions value with an allowed
 * flag. The constructor sets both values, and ToString renders them on one line.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfPermission
    {
        public WcfPermission(Permissions task, bool allowed)
        {
            Task = task;
            Allowed = allowed;
        }

        [DataMember]
        public Permissions Task { get; set; }

        [DataMember]
        public bool Allowed { get; set; }

        public override string ToString()
        {
            // The first word is the literal text "Task" produced by nameof, followed by the enum
            // value and then True or False.
            return $"{nameof(Task)} {Task} {Allowed}";
        }
    }
}
