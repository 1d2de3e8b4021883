/*
 * Two in-process endpoints that pass hardware commands to each other. CommandExchangePair creates
 * both and points each at the other. CommandSend on one side raises MessageReceived on the other
 * within the same call. A connection counts only once both sides have called StartConnecting.
 * Either side may start first, and the second start makes both sides raise ConnectionChangedEvent
 * once.
 */
using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class CommandExchangePair
    {
        public CommandExchanger LeftSide
        {
            get;
            private set;
        }
        public CommandExchanger RightSide
        {
            get;
            private set;
        }


        /// <summary>
        /// Both partner links must be set; otherwise sends and connection notices go nowhere.
        /// </summary>
        public CommandExchangePair()
        {
            LeftSide = new CommandExchanger("left");
            RightSide = new CommandExchanger("right");
            
            LeftSide.SetPartner(RightSide);
            RightSide.SetPartner(LeftSide);
        }
    }

    public class CommandExchanger : ICommandExchanger, IHardwareInterface
    {
        public event Action<HardwareCommands, byte[]> MessageReceived;
        public event Action<ICommandExchanger, bool> ConnectionChangedEvent;

        /// <summary>
        /// True only when this side and its partner are both opened. False when no partner is set.
        /// </summary>
        public bool Connected
        {
            get
            {
                return IsOpened && mPartner?.IsOpened == true;
            }
        }

        public bool IsOpened { get; set; }


        public CommandExchanger(string name)
        {
            this.Name = name;
        }

        public string Name
        {
            get;
        }

        private CommandExchanger mPartner;
        public void SetPartner(CommandExchanger partner)
        {
            mPartner = partner;
        }


        /// <summary>
        /// The partner's MessageReceived handlers run on the sender's thread before this method
        /// returns.
        /// </summary>
        public void CommandSend(HardwareCommands command, byte[] data)
        {
            //Assuming zero packet loss...for testing that works
            mPartner?.ReceiveMessage(command, data);
        }

        public void ReceiveMessage(HardwareCommands command, byte[] data)
        {
            MessageReceived?.Invoke(command, data);
        }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// IsOpened is set before notifying the partner, so handlers that read Connected during the
        /// partner's event see true once the partner is also opened.
        /// </summary>
        public void StartConnecting()
        {
            Common.Log.Write(Name + " : start connecting");
            IsOpened = true;
            //don't fire event until the partner side is ready
            mPartner?.PartnerConnected();

            if (mPartner?.IsOpened == true)
            {
                Common.Log.Write(Name + " : partner is opened, firing connection change event");
                ConnectionChangedEvent?.Invoke(this, true);
            }
        }

        /// <summary>
        /// Called from the partner's StartConnecting. Raises this side's event only if this side
        /// has already opened.
        /// </summary>
        public void PartnerConnected()
        {
            if (IsOpened)
            {
                Common.Log.Write(Name + " : partner connected, is opened, firing connection change event");
                ConnectionChangedEvent?.Invoke(this, true);
            }
            else
            {
                Common.Log.Write(Name + " : partner connected, not opened yet");
            }
        }
    }
}
