using System;
using Common.EventAggregator;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ServiceInterface;
using ToolControl.Tests.Database;
using ToolControlSystem.Interfaces;

namespace ToolControl.Tests.GuiShared
{
    //  The admin client's info object as a manager's save hands it to AbstractGuiUpdater.Execute: the rig's database, the test's events,
    //  and the service played by a proxy that takes each update as sent, or answers as the test says
    public static class AdminClient
    {
        public static void Save(this UpdateRig rig, AbstractGuiUpdater updater, IEventAggregator events = null, Func<string, object[], object> service = null)
        {
            // By default the service returns its first argument, which is the update as sent, as
            // if the service accepted it unchanged.
            var serviceInterface = Answers.Create<IDeviceService>(service ?? ((op, args) => args[0]));
            events = events ?? new EventManager();
            // info is declared first so the lambda can capture it and hand it to the
            // ServiceOperationWrapper it creates.
            IDisplayManagerBase info = null;
            // Any member not listed here answers null.
            info = Answers.Create<IDisplayManagerBase>((op, args) => op switch
            {
                "get_DbConnectionString" => rig.ConnectionString,
                "get_EventManager" => events,
                "get_ServiceInterface" => serviceInterface,
                "get_ServiceWrapper" => new ServiceOperationWrapper(info),
                "get_GuiType" => GuiTypes.PersonalComputer,
                _ => null,
            });
            updater.Execute(info);
        }
    }
}
