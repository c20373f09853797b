/*
 * Brings up the radio and a GATT server, has a central write a hello command, and waits for the
 * server's change event before advertising stops. It then narrows NLog output to the engine's
 * verification line, then creates and releases the engine. The server's handlers are attached
 * before advertising starts and before the central writes.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using GarneLor.Bluetooth.LE;
using GarneLor.HWR;
using GarneLor.Metadata;
using NLog;
using NLog.Config;
using NLog.Filters;
using NLog.Targets;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace GarneLor.Example
{
    /// <summary>
    /// The host's part of a pairing: turns the radio on, publishes the GATT services, lets the
    /// stand-in keyboard of stubs/Windows say hello (a 1001 message), prints it and stops; then
    /// starts the handwriting engine and prints what its licence check and start callback said.
    /// </summary>
    class Program
    {
        static int Main()
        {
            if (!new GattContext().SetBluetoothStateAsync(true))
            {
                Console.WriteLine("Bluetooth could not be switched on");
                return 1;
            }

            using (var server = new GattServerContext())
            {
                // The callback sets this for any message, not only a 1001, so the wait ends on the
                // first write of any kind.
                var received = new ManualResetEventSlim();
                server.ClientConnected += (s, e) => Console.WriteLine($"Connected: {e.Device.Id} ({e.Device.Name})");
                server.CharacteristicValueChanged += (s, e) =>
                {
                    if (e.Message is KbBLEMessage1001 hello)
                    {
                        Console.WriteLine($"Keyboard name: {hello.DeviceName}, id: {hello.DeviceId}, type: {hello.DeviceType}");
                    }
                    received.Set();
                };
                server.StartPublishAdvertisement();

                var keyboard = BluetoothAir.AddCentral("kb-1", "Pad");
                keyboard.Subscribe(GattServiceUuidHelper.CommandCharUuid);
                keyboard.Subscribe(GattServiceUuidHelper.KeepaliveCharUuid);
                keyboard.SetSessionStatus(GattSessionStatus.Active);
                keyboard.WriteAsync(GattServiceUuidHelper.CommandCharUuid, Hello("Pad", "kb-1", 1), true).Wait();

                // On timeout the run still stops advertising, goes on to the engine and exits with
                // 0.
                if (!received.Wait(TimeSpan.FromSeconds(5)))
                {
                    Console.WriteLine("No message arrived");
                }
                server.StopPublishAdvertisement();
            }

            // Only the engine's licence verification is shown of the log.
            var rule = new LoggingRule("AlroLio", LogLevel.Info, new ConsoleTarget() { Layout = "${message}" });
            rule.Filters.Add(new WhenContainsFilter() { Layout = "${message}", Substring = "Verify code", Action = FilterResult.Log });
            // With the default set to Ignore, a message is written only when the filter's Log
            // action matches it.
            rule.FilterDefaultAction = FilterResult.Ignore;
            LogManager.Configuration = new LoggingConfiguration() { LoggingRules = { rule } };
            new HWREngine(started => Console.WriteLine($"Handwriting engine started: {started}")).Release();
            return 0;
        }

        // [version][command 0x1001][sequence][name length][name][id length][id][type]
        static byte[] Hello(string name, string id, byte type)
        {
            var nameBytes = Encoding.UTF8.GetBytes(name);
            var idBytes = Encoding.UTF8.GetBytes(id);
            // Each length is stored in a single byte, so it is taken modulo 256. For example,
            // Hello("Pad", "kb-1", 1) yields 1, 0x10, 0x01, 1, 3, the 3 name bytes, 4, the 4 id
            // bytes, then 1: 14 bytes in all.
            return new byte[] { 1, 0x10, 0x01, 1, (byte)nameBytes.Length }.Concat(nameBytes)
                .Concat(new[] { (byte)idBytes.Length }).Concat(idBytes).Concat(new[] { type }).ToArray();
        }
    }
}
