/*
 * Assembles keystrokes from a keyboard-wedge barcode reader into scans. WinKeyCapture installs a
 * global hook on the UI thread, and each reported key code reaches OnKeyCaptured. That method
 * buffers digit and letter keys until Enter, then publishes the collected text as a
 * KeyboardScanner UserScanData on a background task. Scan-request and clear-data events reset the
 * buffer, so keys typed before a scan are discarded. Dispose unsubscribes both events and removes
 * the hook.
 */
using System;
using Common;
using Common.EventAggregator;
using GuiShared;
using GuiShared.Events;

namespace ToolControlGUI.HardwareInterfaces {
   public class KeyboardListener : IDisposable {
      private IEventAggregator mEventAggregator;
      private int mKeyboardBufferIndex = 0;
      /// <summary>
      /// Holds at most 128 characters; mKeyboardBufferIndex is both the next write position and the
      /// current scan length.
      /// </summary>
      private char[] mKeyboardBuffer = new char[128];

      public KeyboardListener(IEventAggregator eventAggregator) {
         mEventAggregator = eventAggregator;
         mEventAggregator.GetEvent<UserScanRequestEvent>().Subscribe(OnUserScanRequestEvent, true);
         mEventAggregator.GetEvent<UserScanClearDataEvent>().Subscribe(OnUserScanClearDataEvent, true);
         // The hook is set on the UI thread, but exceptions are raised on the constructing thread.
         ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(delegate {
            WinKeyCapture.KeyCaptured += OnKeyCaptured;
            WinKeyCapture.SetHook();
         });
      }
      private void ClearKeyboardBuffer() {
         mKeyboardBufferIndex = 0;
      }
      private void OnUserScanRequestEvent(bool isStarting) {
         ClearKeyboardBuffer();
      }
      private void OnUserScanClearDataEvent(object a) {
         ClearKeyboardBuffer();
      }
      public void Dispose() {
         mEventAggregator.GetEvent<UserScanClearDataEvent>().Unsubscribe(OnUserScanClearDataEvent);
         mEventAggregator.GetEvent<UserScanRequestEvent>().Unsubscribe(OnUserScanRequestEvent);
         WinKeyCapture.UnHook();
         WinKeyCapture.KeyCaptured -= OnKeyCaptured;
      }
      private void OnKeyCaptured(object obj) {
         int key = (int)obj;
         if(key == 13) {     //reader generates enter after the barcode
            // The text is copied out first; the buffer is then zeroed and the index reset so the
            // next scan starts empty.
            string scannedString = new string(mKeyboardBuffer, 0, mKeyboardBufferIndex);
            Array.Clear(mKeyboardBuffer, 0, mKeyboardBuffer.Length);
            mKeyboardBufferIndex = 0;
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(()=> {
               mEventAggregator.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData(scannedString, UserScanSources.KeyboardScanner));
            });
         } else {
            // Once 128 characters are buffered, further keys are dropped until Enter ends the
            // scan.
            if(mKeyboardBufferIndex < mKeyboardBuffer.Length) {
               // These are Windows virtual-key codes: 48–57 for top-row digits, 65–90 for letters
               // (stored as uppercase), and 96–105 for numeric keypad digits. For example, keypad
               // 7 (103) becomes 55, which is '7'. Every other key, such as punctuation, is
               // skipped.
               if((key >= 48 && key <= 57) || (key >= 65 && key <= 90) || (key >= 96 && key <= 105)) {
                  if(key >= 96 && key <= 105) key = key - 48;     //numeric keypad digits to '0'..'9'
                  mKeyboardBuffer[mKeyboardBufferIndex++] = (char)key;
               }
            }
         }
      }
   }
}
