/*
 * Holds the on/off state of the front LEDs, the rear LEDs, a shared LED enable and an illumination
 * power enable, each driven through its own pin callback. Every setter calls its callback first
 * and caches the value afterwards, so a callback that throws leaves the cached state unchanged.
 * Turning either LED group on also switches the shared enable on, but nothing here turns the
 * shared enable off again.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.IlluminationSystem
{
    public class IlluminationManager
    {
        private readonly Action<bool> mFrontLedController;
        private readonly Action<bool> mRearLedController;
        private readonly Action<bool> mLedEnableController;
        private readonly Action<bool> mPowerEnableController;

        private bool mFrontLeds;
        private bool mRearLeds;
        private bool mLedEnable;
        private bool mPowerEnable;

        #region Public Properties

        /// <summary>
        /// Only a request to turn on touches LedEnable; turning the front LEDs off leaves the
        /// enable as it was. PowerEnable is never changed here.
        /// </summary>
        public bool FrontLeds
        {
            get => mFrontLeds;
            set
            {
                if (value == true && LedEnable == false)
                {
                    LedEnable = true;
                }

                mFrontLedController(value);
                mFrontLeds = value;
            }
        }

        public bool RearLeds
        {
            get => mRearLeds;
            set
            {
                if (value == true && LedEnable == false)
                {
                    LedEnable = true;
                }

                mRearLedController(value);
                mRearLeds = value;
            }
        }

        public bool LedEnable
        {
            get => mLedEnable;
            set
            {
                mLedEnableController(value);
                mLedEnable = value;
            }
        }

        public bool PowerEnable
        {
            get => mPowerEnable;
            set
            {
                mPowerEnableController(value);
                mPowerEnable = value;
            }
        }

        #endregion

        public IlluminationManager(Action<bool> frontLedController, Action<bool> rearLedController, Action<bool> ledEnableController, Action<bool> powerEnableController)
        {
            mFrontLedController = frontLedController;
            mRearLedController = rearLedController;
            mLedEnableController = ledEnableController;
            mPowerEnableController = powerEnableController;
        }

        /// <summary>
        /// Success is reported once both setters return. If a setter throws, the callback is
        /// skipped.
        /// </summary>
        public void AllOff(Action<HardwareResponseCodes> callback)
        {
            FrontLeds = false;
            RearLeds = false;
            callback?.Invoke(HardwareResponseCodes.Success);
        }

        public void RearOnly(Action<HardwareResponseCodes> callback)
        {
            FrontLeds = false;
            RearLeds = true;
            callback?.Invoke(HardwareResponseCodes.Success);
        }

        /// <summary>
        /// Both LED groups are switched off before illumination power is cut, and LedEnable keeps
        /// its current value.
        /// </summary>
        public void FullPowerDown()
        {
            AllOff(null);
            PowerEnable = false;
        }
    }
}
