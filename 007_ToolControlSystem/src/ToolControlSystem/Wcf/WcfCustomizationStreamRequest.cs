using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    //  The customizations of an employee, a location or one customization; none given, all of them
    [DataContract]
    public class WcfCustomizationStreamRequest : WcfDbStreamRequest
    {
        [DataMember]
        public int? EmployeeId { get; set; }

        [DataMember]
        public int? LocationId { get; set; }

        [DataMember]
        public int? CustomizationId { get; set; }
    }
}
