/*
 * Starts the lock board process: it uses the real GPIO controller when the board's device files
 * exist and otherwise the StandInLockBoard one. It then runs the mediator and blocks until either
 * the mediator's stop callback or Ctrl+C sets the stop event.
 */
using System;
using System.Device.Gpio;
using System.IO;
using System.Linq;
using System.Threading;
using ToolControlHardware.LockBoardPi.Mediator;
using ToolControlHardware.Stubs;

namespace ToolControlHardware.LockBoardPi
{
    public static class Program
    {
        //-----------------------------------------------------------------------------------
        public static int Main(string[] args)
        {
            var settings = LockBoardSettings.Load(args);
            GpioController gpio;
            if (HasBoardDevices())
            {
                gpio = new GpioController();
            }
            else
            {
                DisplayLogHelper.Add("BOARD", "No /dev/i2c-1, /dev/spidev0.*, /dev/gpiochip0: running on the stand-in board", "-");
                gpio = new StandInLockBoard().Install();
            }

            using (var stop = new ManualResetEventSlim())
            using (var mediator = new LockBoardMediator(settings, gpio, stop.Set))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Cancelling the default termination lets Main leave the using blocks, dispose
                    // the mediator and flush the log.
                    e.Cancel = true;
                    stop.Set();
                };
                // Blocks until Start finishes; a failure is rethrown as its own exception, not
                // wrapped in an AggregateException.
                mediator.Start().GetAwaiter().GetResult();
                stop.Wait();
                DisplayLogHelper.Add("BOARD", "Stopping", "-");
            }
            Common.Log.Flush();
            return 0;
        }

        //-----------------------------------------------------------------------------------
        private static bool HasBoardDevices()
        {
            // All three must exist; any file matching spidev0.* counts.
            return File.Exists("/dev/i2c-1") && File.Exists("/dev/gpiochip0") && Directory.EnumerateFiles("/dev", "spidev0.*").Any();
        }
    }
}
