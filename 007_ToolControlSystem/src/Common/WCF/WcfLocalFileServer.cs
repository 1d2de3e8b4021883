/*
 * Describes a local file server entry with an id, a path, notes and a delete flag, with a full
 * Copy and an Update that takes only the editable text fields from another entry.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfLocalFileServer : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string ServerPath { get; set; }

        [DataMember]
        public string Notes { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete { get; set; }

        public WcfLocalFileServer Copy()
        {
            return new WcfLocalFileServer
            {
                Id = Id,
                ServerPath = ServerPath,
                Notes = Notes,
                Delete = Delete
            };
        }
        /// <summary>
        /// Copies ServerPath and Notes only; Id and Delete keep their current values, so the entry
        /// keeps its identity and its deletion mark. lfs must not be null.
        /// </summary>
        public void Update(WcfLocalFileServer lfs)
        {
            ServerPath = lfs.ServerPath;
            Notes = lfs.Notes;
        }

        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            logStr.Append($"{nameof(Id)} = {Id}; ");
            logStr.Append($"{nameof(Delete)} = {Delete}; ");
            logStr.Append($"{nameof(ServerPath)} = {ServerPath}; ");
            logStr.Append($"{nameof(Notes)} = {Notes}; ");

            return logStr.ToString();
        }
    }
}
