/*
 * Lists what the shared screens and service code reach through the program's info object: the
 * event aggregator, the database connection, the current employee, the service channel and its
 * wrapper, and the factories for commands, error handlers and collections. It extends
 * IStreamingInfo, so the same object also serves file streaming.
 */
using System.Data.Common;
using Common.EventAggregator;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.ServiceInterface;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    //  The program's info object as the shared code uses it
    public interface IDisplayManagerBase : IStreamingInfo
    {
        IEventAggregator EventManager { get; }
        GuiTypes GuiType { get; }
        DbConnectionStringBuilder DbConnectionString { get; }
        IUserDefinedFieldCacheProvider UserDefinedFieldCache { get; }
        WcfEmployee CurrentEmployee { get; }
        bool IsEmployeeLoggedIn { get; }

        IDeviceService ServiceInterface { get; }
        ServiceOperationWrapper ServiceWrapper { get; }
        WcfServiceInfo ServiceInfo { get; }
        /// <summary>
        /// Redeclared with new to add a setter, because IStreamingInfo needs only a getter, as the
        /// read-only StreamingInfoBasic shows.
        /// </summary>
        new string StreamToken { get; set; }

        CommandFactory CommandFactory { get; }
        ErrorHandlerDelegate ErrorHandlerFactory { get; }
        EmbeddedDisplayManager EmbeddedDisplay { get; }
        IObservableCollectionFactory ObservableCollectionFactory { get; }
    }
}
