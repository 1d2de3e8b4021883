/*
 * Drives an on-screen keyboard overlay that collects one string and hands it back through a
 * callback. The constructor picks one of three key layouts, and each layout fills four row lists
 * and a shift-label list. The shift command steps one index through all of those lists, and the
 * view reads the current rows through that index. Every edit passes through Text, which uppercases
 * when required, filters with the per-character check, recomputes IsValid for the accept command
 * and pushes the text, masked if hidden, to an optional embedded display. Accept, cancel, timeout
 * and upgrade all end in the callback, which runs at most once.
 */
using Common;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using static GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayControllerTextEntry;

namespace GuiShared.ViewModels
{
    public class TouchScreenKeyboardOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        /// <summary>
        /// Default maxLength that both public constructors use when the caller gives none.
        /// </summary>
        public const int DEFAULT_MAX_CHARACTERS = 256;
        private readonly object mInvokeCallbackLock = new object();

        /// <summary>
        /// Public entry for masked entry: hideText sets both SupportsHideText and the starting
        /// TextIsHidden, and no validators are used.
        /// </summary>
        public TouchScreenKeyboardOverlayVM(IDisplayManagerBase info, TouchScreenKeyboardKeySets keySet, string userPrompt, string initialValue, Action<string> callback, bool hideText,
                                        int maxLength = DEFAULT_MAX_CHARACTERS, int inactivityTimeoutSeconds = 0)
            : this(info, keySet, userPrompt, initialValue, maxLength, callback, hideText, null, null, inactivityTimeoutSeconds)
        { }
        /// <summary>
        /// Public entry that takes whole-text and per-character validators; hideText is always
        /// false on this path.
        /// </summary>
        public TouchScreenKeyboardOverlayVM(IDisplayManagerBase info, TouchScreenKeyboardKeySets keySet, string userPrompt, string initialValue, Action<string> callback,
                                        int maxLength = DEFAULT_MAX_CHARACTERS, Func<string, bool> validator = null, Func<string, bool> byCharValidator = null, int inactivityTimeoutSeconds = 0)
            : this(info, keySet, userPrompt, initialValue, maxLength, callback, false, validator, byCharValidator, inactivityTimeoutSeconds)
        { }
        private TouchScreenKeyboardOverlayVM(IDisplayManagerBase info, TouchScreenKeyboardKeySets keySet, string userPrompt, string initialValue, int maxLength, Action<string> callback, bool hideText = false,
                                    Func<string, bool> validator = null, Func<string, bool> byCharValidator = null, int inactivityTimeoutSeconds = 0)
            : base(info, inactivityTimeoutSeconds)
        {
            // The validators and ForceUpperCase are set before Text is assigned below, so the
            // initial value is already uppercased, filtered and checked for IsValid.
            mValidator = validator;
            mByCharValidator = byCharValidator;
            SupportsHideText = hideText;
            // Setting TextIsHidden calls UpdateDisplayController, which does nothing yet because
            // the display controller is created last.
            TextIsHidden = hideText;

            ForceUpperCase = keySet == TouchScreenKeyboardKeySets.SerialNumberEntry;

            KeySetInit(keySet);
            UserPrompt = userPrompt;
            mShiftIndex = 0;
            mCallback = callback;
            // A null initial value becomes empty, so the setter never uppercases null and masking
            // can always count a length.
            Text = initialValue ?? string.Empty;
            MaxLength = maxLength;
            CancelCommand = info.CommandFactory.Create(x => CancelCommandExecute(), ConditionLocations.TouchKeyboardCancel, handlerType: HandlerType.DisplayOverlay_Background, tracK: true);
            // The factory receives vm => vm.IsValid over this instance, which ties the accept
            // command to the result of the whole-text validator.
            AcceptCommand = info.CommandFactory.Create(x => AcceptCommandExecute(x), this, vm => vm.IsValid, x => x, ConditionLocations.TouchKeyboardAccept, handlerType: HandlerType.DisplayOverlay_Background);
            ShiftCommand = info.CommandFactory.Create(x => ShiftCommandExecute(), ConditionLocations.TouchKeyboardShift, handlerType: HandlerType.DisplayOverlay_Background, tracK: true, withParam: ShiftKeySupported);
            ToggleShowHideTextCommand = info.CommandFactory.Create(x => ToggleShowHideTextCommandExecute(), ConditionLocations.TouchKeyboardShowHide, handlerType: HandlerType.DisplayOverlay_Background, tracK: true,
                                                                                                                                                                                 withParam: SupportsHideText);
            if (info.EmbeddedDisplay != null)
            {
                // Built only when an embedded display exists, and seeded with the current text,
                // already masked if hideText was set.
                mDisplayController = new EmbeddedDisplayControllerTextEntry(info, CancelCommand, AcceptCommand, userPrompt, GetDisplayControllerText());
            }
        }

        private void KeySetInit(TouchScreenKeyboardKeySets keySet)
        {
            // Each case fills all four row lists and the shift-label list with the same number of
            // entries, because mShiftIndex indexes all of them together.
            switch (keySet)
            {
                case TouchScreenKeyboardKeySets.FullKeyboard:
                    FullKeyboardCharSetInit();
                    break;
                case TouchScreenKeyboardKeySets.SerialNumberEntry:
                    SerialNumberCharSetInit();
                    break;
                case TouchScreenKeyboardKeySets.TenKey:
                // PwOnly uses the same digit rows as TenKey.
                case TouchScreenKeyboardKeySets.PwOnly:
                    TenKeyCharSetInit();
                    break;
                default:
                    // An unknown key set makes the constructor throw, so no overlay is built.
                    throw new NotImplementedException($"Keyset {keySet} not implemented");
            }
        }

        private void SerialNumberCharSetInit()
        {
            // One entry per list keeps mShiftIndex at 0; the rows hold only uppercase letters and
            // digits, which matches ForceUpperCase for this key set.
            ShiftKeySupported = false;
            mShiftIndex = 0;
            mCharSetsRow1 = new List<IEnumerable<char>>
                {
                    "0123456789".ToCharArray()
                };
            mCharSetsRow2 = new List<IEnumerable<char>>
                {
                    "QWERTYUP".ToCharArray()
                };
            mCharSetsRow3 = new List<IEnumerable<char>>
                {
                    "ASDFGHJKL".ToCharArray()
                };
            mCharSetsRow4 = new List<IEnumerable<char>>
                {
                    "ZXCVBNM".ToCharArray()
                };
            // A single empty label makes ShiftKeySymbol empty, and a shift press wraps the index
            // straight back to 0.
            mShiftKeySymbolSet = new List<string>
                {
                    string.Empty
                };
        }

        private void TenKeyCharSetInit()
        {
            // Only this layout sets UseTenKeyFormat; its four rows form a 7-8-9 / 4-5-6 / 1-2-3 /
            // 0 pad.
            UseTenKeyFormat = true;
            ShiftKeySupported = false;
            mShiftIndex = 0;

            mCharSetsRow1 = new List<IEnumerable<char>>
                {
                    "789".ToCharArray()
                };
            mCharSetsRow2 = new List<IEnumerable<char>>
                {
                    "456".ToCharArray()
                };
            mCharSetsRow3 = new List<IEnumerable<char>>
                {
                    "123".ToCharArray()
                };
            mCharSetsRow4 = new List<IEnumerable<char>>
                {
                    "0".ToCharArray()
                };
            // Same single empty label as the serial layout, so shifting has no visible effect.
            mShiftKeySymbolSet = new List<string>
                {
                    string.Empty
                };
        }

        private void FullKeyboardCharSetInit()
        {
            ShiftKeySupported = true;
            mShiftIndex = 0;
            string r1 = GUIStrings.KeypadRow1;
            // Each row has three layers at matching indexes: 0 is lowercase and 1 is uppercase,
            // both derived from one localized row, and 2 is a separate localized alternate row.
            mCharSetsRow1 = new List<IEnumerable<char>>
                {
                    r1.ToLowerInvariant().ToCharArray(),
                    r1.ToUpperInvariant().ToCharArray(),
                    GUIStrings.KeypadRow1Alt.ToCharArray()
                };
            string r2 = GUIStrings.KeypadRow2;
            mCharSetsRow2 = new List<IEnumerable<char>>
                {
                    r2.ToLowerInvariant().ToCharArray(),
                    r2.ToUpperInvariant().ToCharArray(),
                    GUIStrings.KeypadRow2Alt.ToCharArray()
                };
            string r3 = GUIStrings.KeypadRow3;
            mCharSetsRow3 = new List<IEnumerable<char>>
                {
                    r3.ToLowerInvariant().ToCharArray(),
                    r3.ToUpperInvariant().ToCharArray(),
                    GUIStrings.KeypadRow3Alt.ToCharArray()
                };
            string r4 = GUIStrings.KeypadRow4;
            mCharSetsRow4 = new List<IEnumerable<char>>
                {
                    r4.ToLowerInvariant().ToCharArray(),
                    r4.ToUpperInvariant().ToCharArray(),
                    GUIStrings.KeypadRow4Alt.ToCharArray()
                };
            // The labels line up with the layers but name the next one: index 0 shows lowercase
            // under the upper-case label, 1 shows uppercase under the symbols label, and 2 shows
            // the alternate row under the lowercase label.
            mShiftKeySymbolSet = new List<string>
                {
                    GUIStrings.KeyboardUpperCaseSymbol,
                    GUIStrings.KeyboardSymbolsSymbol,
                    GUIStrings.KeyboardLowerCaseSymbol
                };
        }

        /// <summary>
        /// Returns the layer for the current shift index, or null only if no key set filled the
        /// list.
        /// </summary>
        public IEnumerable<char> CharSetRow1Current => mCharSetsRow1?[mShiftIndex];
        public IEnumerable<char> CharSetRow2Current => mCharSetsRow2?[mShiftIndex];
        public IEnumerable<char> CharSetRow3Current => mCharSetsRow3?[mShiftIndex];
        public IEnumerable<char> CharSetRow4Current => mCharSetsRow4?[mShiftIndex];

        public string ShiftKeySymbol => mShiftKeySymbolSet?[mShiftIndex];

        public ICommand CancelCommand { get; }
        public ICommand AcceptCommand { get; }
        public ICommand ShiftCommand { get; }
        public ICommand ToggleShowHideTextCommand { get; }
        public int MaxLength { get; }

        public bool ShiftKeySupported { get; private set; }
        public bool UseTenKeyFormat { get; private set; }
        public string UserPrompt { get; }
        public bool SupportsHideText { get; }
        public bool ForceUpperCase { get; }
        private bool mTextIsHidden;
        /// <summary>
        /// The setter always raises a change and refreshes the embedded display, so masked or plain
        /// text appears at once.
        /// </summary>
        public bool TextIsHidden
        {
            get => mTextIsHidden;
            set
            {
                mTextIsHidden = value;
                OnPropertyChanged(nameof(TextIsHidden));
                UpdateDisplayController();
            }
        }

        private string mText = string.Empty;
        public string Text
        {
            get => mText;
            set
            {
                //The call to UpdateDisplayController in the propertychanged 
                //is not thread protected, so do all that here.
                string inText = ForceUpperCase ? value.ToUpperInvariant() : value;

                // A rejected change leaves mText as it was, but the notification below still
                // fires, so a bound view reads back the stored text. For example, with
                // ForceUpperCase the input "ab1" becomes "AB1" before either validator sees it.
                if (mByCharValidator?.Invoke(inText) ?? true)
                {
                    mText = inText;
                    // A missing whole-text validator counts as valid.
                    IsValid = mValidator?.Invoke(inText) ?? true;
                    UpdateDisplayController();
                }
                OnPropertyChanged(nameof(Text));
            }
        }

        private void UpdateDisplayController()
        {
            mDisplayController?.UpdateDisplayedText(GetDisplayControllerText());
        }

        private string GetDisplayControllerText()
        {
            if (TextIsHidden)
            {
                // Masks by length only, so "abc" shows as "***".
                return new string('*', mText.Length);
            }

            return mText;
        }

        private bool mIsValid;
        public bool IsValid
        {
            get => mIsValid;
            set
            {
                // Raises a change only when the value flips, so repeated edits that stay valid do
                // not re-notify listeners.
                if (mIsValid != value)
                {
                    mIsValid = value;
                    OnPropertyChanged(nameof(IsValid));
                }
            }
        }
        
        private void CancelCommandExecute()
        {
            // Cancel hands null to the callback.
            Finish(null);
        }

        protected virtual void AcceptCommandExecute(object b)
        {
            // Virtual so a subclass can change what accepting does; the base hands over the
            // current text.
            Finish(Text);
        }

        private void ShiftCommandExecute()
        {
            // Cycles with wrap-around. With three labels the index goes 0, 1, 2, then 3 exceeds 2
            // and resets to 0; with one label it stays at 0.
            mShiftIndex++;
            if (mShiftIndex > mShiftKeySymbolSet.Count - 1)
            {
                mShiftIndex = 0;
            }

            // All five bound values depend on mShiftIndex, so each one is re-announced.
            OnPropertyChanged(nameof(ShiftKeySymbol));
            OnPropertyChanged(nameof(CharSetRow1Current));
            OnPropertyChanged(nameof(CharSetRow2Current));
            OnPropertyChanged(nameof(CharSetRow3Current));
            OnPropertyChanged(nameof(CharSetRow4Current));
        }

        private void ToggleShowHideTextCommandExecute()
        {
            TextIsHidden = !TextIsHidden;
        }

        protected void Finish(string result)
        {
            // OnFinished runs first and releases the embedded display before the callback receives
            // the result.
            OnFinished();
            InvokeCallbackProtected(result);
        }

        protected override void OnFinished()
        {
            // Set to null after disposal, so later text updates skip the display.
            if (mDisplayController != null)
            {
                mDisplayController.Dispose();
                mDisplayController = null;
            }

            // An upgrade finish is handled the same way as a timeout and hands null to the
            // callback.
            if (FinishType == OverlayFinishTypes.ChildVmTimedOut || FinishType == OverlayFinishTypes.Upgrading)
            {
                //Cancel the dialog on timeout.
                InvokeCallbackProtected(null);
            }
            base.OnFinished();
        }

        private void InvokeCallbackProtected(string result)
        {
            lock (mInvokeCallbackLock)
            {
                // The callback is cleared under the lock after its first call. If both
                // OnFinished's null and Finish's result arrive, only the first one reaches the
                // caller.
                if (mCallback != null)
                {
                    mCallback(result);
                    mCallback = null;
                }
            }
        }
        //These thinks cannot be changed later since the command is built in the constructor.
        #region Private Fields
        private readonly Func<string, bool> mValidator;
        private readonly Func<string, bool> mByCharValidator;

        /// <summary>
        /// Stays null when there is no embedded display, and every use checks for null.
        /// </summary>
        private EmbeddedDisplayControllerTextEntry mDisplayController;
        /// <summary>
        /// Shared index into the four row lists and mShiftKeySymbolSet.
        /// </summary>
        private int mShiftIndex;
        private Action<string> mCallback;
        
        private List<IEnumerable<char>> mCharSetsRow1;

        private List<IEnumerable<char>> mCharSetsRow2;

        private List<IEnumerable<char>> mCharSetsRow3;

        private List<IEnumerable<char>> mCharSetsRow4;

        private List<string> mShiftKeySymbolSet;

        #endregion Private Fields
    }
}
