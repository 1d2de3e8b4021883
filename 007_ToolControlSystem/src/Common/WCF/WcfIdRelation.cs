/*
 * Holds a pair of integer ids that is compared by value, so two relations with the same Id1 and
 * Id2 are equal and hash alike; order matters, so (1,2) and (2,1) are not equal.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfIdRelation : ILoggable
    {
        [DataMember]
        public int Id1 { get; set; }
        [DataMember]
        public int Id2 { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as WcfIdRelation;
            return other != null && other.Id1 == Id1 && other.Id2 == Id2;
        }
        public override int GetHashCode()
        {
            // Runs unchecked so the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = (int)2166136261;
                hashCode = (hashCode * 16777619) ^ Id1;
                hashCode = (hashCode * 16777619) ^ Id2;
                return hashCode;
            }
        }

        public string LogInfo()
        {
            return $"{nameof(Id1)}: {Id1} {nameof(Id2)}: {Id2}; ";
        }
    }
}
