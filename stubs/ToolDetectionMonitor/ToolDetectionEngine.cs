//  Stand-in for the ToolDetectionMonitor engine's drawer processing (the camera tool-detection library, not in this
//  repository): when a drawer closes it reports that the drawer's data is available, then a plain result: nothing
//  issued or returned, the drawer's returns confirmed. It reports once the close has been handled, as the engine's
//  processing of the drawer's images follows it.
using System;
using System.Threading.Tasks;
using Common.EventAggregator;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Events;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolDetectionMonitor
{
    public class ToolDetectionEngine : IDisposable
    {
        private const int PROCESSING_MILLISECONDS = 500;

        private readonly IEventAggregator mEventManager;
        private readonly IDrawerStateChangeEventProvider mDrawerStateProvider;

        public ToolDetectionEngine(IEventAggregator eventManager, IDrawerStateChangeEventProvider drawerStateProvider)
        {
            mEventManager = eventManager;
            mDrawerStateProvider = drawerStateProvider;
            mDrawerStateProvider.DrawerStateChangedEvent += OnDrawerStateChanged;
        }

        public void Dispose()
        {
            mDrawerStateProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
        }

        private void OnDrawerStateChanged(DrawerStateChangeData data)
        {
            if (data.IsOpen)
            {
                return;
            }
            Task.Delay(PROCESSING_MILLISECONDS).ContinueWith(t =>
            {
                mEventManager.GetEvent<ToolDetectionDataAvailableEvent>().Publish(new ToolDetectionSummaryData());
                mEventManager.GetEvent<ToolDetectionDataProcessingCompleteEvent>().Publish(new ToolBoxDrawerProcessingCompleteEventData
                {
                    Drawer = data.DrawerNumber,
                    AllReturnsConfirmedForDrawer = true,
                    ToolIssuedOrReturned = false,
                });
            });
        }
    }
}
