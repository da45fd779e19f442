/*
 * Wraps one SMBus bridge device, opening it on demand and reopening it once it reports closed, and
 * forwards telemetry reads, data writes, GPIO configuration and eFuse construction to it. Each
 * forwarding method goes through SMBusBridge, which guards opening and resetting with a semaphore.
 * On Peach units a timer reads a presence register and an alarm register once at start and then
 * every 12 seconds. It clears alarm bits for occupied slots and writes the alarm register back
 * only when it changed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;
using Valrator.Libraries.PeachSMBus;

namespace Valrator.Libraries.Monitoring.Services
{
    public class SMBusService : FrameworkServiceBase, ISMBusService, IDisposable
    {
        /// <summary>
        /// A TimeSpan.Zero value would skip both the timer and the bridge disposal registration in
        /// the constructor.
        /// </summary>
        private static readonly TimeSpan pollingInterval = TimeSpan.FromSeconds(12);
        private readonly IUnitKeyService _unitKeyService;
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// Null until a device is found and opened, and set back to null when it is found closed.
        /// </summary>
        private PeachSMBusBridge _smbusBridge;

        /// <summary>
        /// Each access may open or reopen the device and throws InvalidOperationException when none
        /// is open, so a cached reference can go stale after a close.
        /// </summary>
        public PeachSMBusBridge SMBusBridge => LoadSMBusBridge();

        public SMBusService(Logger logger, IUnitKeyService unitKeyService) : base(logger)
		{
            // The timer exists only for Peach units; the bridge lock exists for every type, since
            // DeviceService also reads the bus on MediaBlackBox and SdCore17 units.
            _unitKeyService = unitKeyService ?? throw new ArgumentNullException(nameof(unitKeyService));
            _semaphore = new SemaphoreSlim(1, 1);

            // only do all this for peach hardware
            if (_unitKeyService.UnitType == Model.UnitType.Peach) 
            {
                if (pollingInterval != TimeSpan.Zero)
                {
                    _logger.Log(LogLevel.Debug, $"Polling SMBus devices every {pollingInterval}.");

                    // poll at the configured interval
                    var timerDisposable = Observable.Interval(pollingInterval)
                                                    .StartWith(0L)
                                                    .Subscribe((_) => PollRegisters());

                    // The disposal lambda reads the field at disposal time, so it disposes
                    // whichever bridge is current then.
                    RegisterForDispose(timerDisposable, Disposable.Create(() => _smbusBridge?.Dispose()));
                }
            }
		}

        public void ReadTelementryRegister(byte slaveAddress, byte register, ushort byteCount, byte[] buffer) => SMBusBridge.readTelementryRegister(slaveAddress, register, byteCount, buffer);

        public void WriteData(byte slaveAddress, byte[] buffer, byte numBytesToWrite) => SMBusBridge.writeData(slaveAddress, buffer, numBytesToWrite);

        public void ReadGpioConfig(out byte direction, out byte mode, out byte function, out byte clkdiv) => SMBusBridge.ReadGpioConfig(out direction, out mode, out function, out clkdiv);

        public void WriteGpioConfig(byte direction, byte mode, byte function, byte clkdiv) => SMBusBridge.WriteGpioConfig(direction, mode, function, clkdiv);

        public void WriteGpioLatches(byte v, byte latchMask) => SMBusBridge.WriteGpioLatches(v, latchMask);

        /// <summary>
        /// Each call builds a new eFuse object bound to the bridge that is current at call time.
        /// </summary>
        public PeachEFuse GetEFuse5066(byte smbusAddress) => new PeachEFuse5066(SMBusBridge, smbusAddress);

        public PeachEFuse GetEFuse25066(byte smbusAddress) => new PeachEFuse25066(SMBusBridge, smbusAddress);

        /// <summary>
        /// Runs on the timer's thread, and every exception is caught here, including the
        /// bridge-not-open one, so a failed poll is logged and the subscription keeps firing.
        /// </summary>
        private void PollRegisters()
        {
            try
            {
                byte[] buffer = new byte[1];
                ReadTelementryRegister(0xc0, 0x38, 1, buffer);
                byte presence = buffer[0];

                byte[] buffer2 = new byte[1];
                ReadTelementryRegister(0xc0, 0x42, 1, buffer2);
                byte alarms = buffer2[0];
                // Kept so the write-back below happens only when some bit was actually cleared.
                byte orig_alarms = buffer2[0];

                // Only the low four bits are checked. For example, presence 0x05 and alarms 0x07:
                // bit 1 is occupied with its alarm set, so alarms becomes 0x05 and is written
                // back. Bits 4 to 7 pass through unchanged.
                for (int i = 0; i < 4; i++)
                {
                    byte mask = (byte)(1 << i);
                    // 1 if slot empty, 0 if slot occupied.
                    if ((presence & mask) == 0 && (alarms & mask) != 0)
                    {
                        // Deassert all alarms for occupied backplane slots.
                        alarms &= (byte)~mask;
                    }
                }

                if (alarms != orig_alarms)
                {
                    // The first byte is the register to write, followed by the new alarm value.
                    WriteData(0xc0, new byte[] { 0x42, alarms }, 2);
                }
            }
            catch (Exception ex)
			{
                _logger.Log(LogLevel.Error, ex, "Unable to read and update registers in backplane hardware.");
            }
        }

        private PeachSMBusBridge LoadSMBusBridge() 
        {
            // lock down to allow SMBusBridge and EFuse functions to use it!
            if (_semaphore.Wait(TimeSpan.FromSeconds(10)))
            {
                // The 10 second wait bounds how long a caller blocks on open or reset. The release
                // in finally keeps one failing open from locking out later callers.
                try
                {
                    // reset if closed
                    if (_smbusBridge?.IsClosed() ?? false)
                    {
                        _smbusBridge.Dispose();
                        _smbusBridge = null;
                    }

                    // Only device index 0 is opened. With no devices the field stays null and the
                    // check below throws.
                    if (_smbusBridge is null && PeachSMBusBridge.GetNumDevices() > 0)
                    {
                        _smbusBridge = PeachSMBusBridge.OpenDevice(0);
                    }
                }
                finally
                {
                    _semaphore.Release();
                }
            }

            // Reached even when the wait times out, so callers may get an existing open bridge
            // without holding the lock; the bridge itself lets one transfer run at a time.
            if (_smbusBridge is null || _smbusBridge.IsClosed())
			{
                throw new InvalidOperationException("SMBusBridge device is not open.");
            }
            return _smbusBridge;
        }
    }
}
