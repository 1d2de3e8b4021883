// Stand-in for the Raspberry Pi's GPIO chip (/dev/gpiochip0) under System.Device.Gpio's GpioController:
// holds each pin's mode and value and raises the pin-changed callbacks. The stand-in board drives the inputs.
using System;
using System.Collections.Generic;
using System.Device.Gpio;
using System.Linq;
using System.Threading;

namespace ToolControlHardware.Stubs
{
    public class StandInGpioDriver : GpioDriver
    {
        private readonly object mLockObject = new object();
        private readonly Dictionary<int, PinValue> mValues = new Dictionary<int, PinValue>();
        private readonly Dictionary<int, PinMode> mModes = new Dictionary<int, PinMode>();
        private readonly List<(int Pin, PinEventTypes Types, PinChangeEventHandler Callback)> mCallbacks = new List<(int, PinEventTypes, PinChangeEventHandler)>();

        public PinValue this[int pin]
        {
            get
            {
                lock (mLockObject)
                {
                    return mValues.TryGetValue(pin, out var value) ? value : PinValue.Low;
                }
            }
        }

        //-----------------------------------------------------------------------------------
        public void Set(int pin, PinValue value)
        {
            PinEventTypes change;
            List<PinChangeEventHandler> callbacks;
            lock (mLockObject)
            {
                if (this[pin] == value)
                {
                    mValues[pin] = value;
                    return;
                }
                mValues[pin] = value;
                change = value == PinValue.High ? PinEventTypes.Rising : PinEventTypes.Falling;
                callbacks = mCallbacks.Where(c => c.Pin == pin && (c.Types & change) != 0).Select(c => c.Callback).ToList();
            }
            foreach (var callback in callbacks)
            {
                callback(this, new PinValueChangedEventArgs(change, pin));
            }
        }

        //-----------------------------------------------------------------------------------
        protected override int PinCount => 28;

        /// <summary>
        /// Does nothing in this stub, whereas a real driver acquires the pin from the chip before
        /// use.
        /// </summary>
        protected override void OpenPin(int pinNumber)
        {
        }

        protected override void ClosePin(int pinNumber)
        {
        }

        protected override void SetPinMode(int pinNumber, PinMode mode)
        {
            lock (mLockObject)
            {
                mModes[pinNumber] = mode;
                if (mode == PinMode.InputPullUp && !mValues.ContainsKey(pinNumber))
                {
                    mValues[pinNumber] = PinValue.High;
                }
            }
        }

        protected override PinMode GetPinMode(int pinNumber)
        {
            lock (mLockObject)
            {
                return mModes.TryGetValue(pinNumber, out var mode) ? mode : PinMode.Input;
            }
        }

        /// <summary>
        /// Reports every mode as supported, unlike real drivers, which reject modes the chip lacks.
        /// </summary>
        protected override bool IsPinModeSupported(int pinNumber, PinMode mode) => true;

        protected override PinValue Read(int pinNumber) => this[pinNumber];

        protected override void Write(int pinNumber, PinValue value) => Set(pinNumber, value);

        /// <summary>
        /// Throws here, whereas a real driver blocks until the event occurs or the token is
        /// cancelled, so GpioController.WaitForEvent cannot be used with this stub.
        /// </summary>
        protected override WaitForEventResult WaitForEvent(int pinNumber, PinEventTypes eventTypes, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        protected override void AddCallbackForPinValueChangedEvent(int pinNumber, PinEventTypes eventTypes, PinChangeEventHandler callback)
        {
            lock (mLockObject)
            {
                mCallbacks.Add((pinNumber, eventTypes, callback));
            }
        }

        protected override void RemoveCallbackForPinValueChangedEvent(int pinNumber, PinChangeEventHandler callback)
        {
            lock (mLockObject)
            {
                mCallbacks.RemoveAll(c => c.Pin == pinNumber && c.Callback == callback);
            }
        }
    }
}
