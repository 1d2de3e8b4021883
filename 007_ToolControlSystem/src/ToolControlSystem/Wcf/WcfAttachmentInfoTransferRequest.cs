using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A file attached to an object, moved to or from the service; without a FileName, the names of the object's attachments (one a line)
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfAttachmentInfoTransferRequest : WcfFileTransferRequest
    {
        public enum ObjectTypes
        {
            Employees,
            Group,
            Location,
            MasterTool,
            Tool,
        }

        public WcfAttachmentInfoTransferRequest(ObjectTypes objectType, int objectId, string fileName = null)
        {
            Type = FileTypes.Attachment;
            ObjectType = objectType;
            ObjectId = objectId;
            FileName = fileName;
        }

        [DataMember]
        public ObjectTypes ObjectType { get; set; }

        [DataMember]
        public int ObjectId { get; set; }
    }
}
