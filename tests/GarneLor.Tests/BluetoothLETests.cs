/*
 * Drives the LE server and client contexts against the in-memory air, in which each test adds
 * simulated centrals or peripherals. The constructor clears the air and switches Bluetooth on, and
 * Dispose clears the air again, so no device or radio state carries over between tests. Server
 * tests have keyboards subscribe to the command and keepalive characteristics and check connection
 * events, parsed writes, part acknowledgements and notifications; client tests check enumeration,
 * connecting, notifications and disconnection. Events can arrive on other threads, so the tests
 * collect them in blocking collections or poll for them with five-second limits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GarneLor.Bluetooth.LE;
using GarneLor.Metadata;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Xunit;

namespace GarneLor.Tests
{
    public class BluetoothLETests : IDisposable
    {
        private static readonly Guid CommandChar = GattServiceUuidHelper.CommandCharUuid;
        private static readonly Guid KeepaliveChar = GattServiceUuidHelper.KeepaliveCharUuid;

        // xunit runs the tests in an AppDomain whose base folder, under Mono, lacks the trailing
        // separator that a program's own domain has, and BluetoothLEAdapter appends "x64\..." to it.
        static BluetoothLETests()
        {
            // On runtimes without this non-public property the lookup gives null, and the base
            // folder is left as it is.
            var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(AppDomain.CurrentDomain);
            if (setup != null && !setup.ApplicationBase.EndsWith("/"))
                setup.ApplicationBase += "/";
        }

        /// <summary>
        /// xunit builds a new instance for every test, so Bluetooth is switched back on even after
        /// a test that turned it off.
        /// </summary>
        public BluetoothLETests()
        {
            BluetoothAir.Clear();
            Assert.True(new GattContext().SetBluetoothStateAsync(true));
        }

        public void Dispose()
        {
            BluetoothAir.Clear();
        }

        // A keyboard that subscribes to both characteristics, then opens its session.
        private static RemoteCentral Keyboard(string id, string name)
        {
            var central = BluetoothAir.AddCentral(id, name);
            Assert.True(central.Subscribe(CommandChar));
            Assert.True(central.Subscribe(KeepaliveChar));
            // The central is already subscribed to both characteristics, so the server reports it
            // as connected as soon as its session becomes Active.
            central.SetSessionStatus(GattSessionStatus.Active);
            return central;
        }

        private static GattServerContext PublishingServer()
        {
            var server = new GattServerContext();
            // Centrals can subscribe only while the server is publishing, as
            // ServerPublishesStopsAndDisposesBothServices shows.
            Assert.True(server.StartPublishAdvertisement());
            return server;
        }

        private static T Next<T>(BlockingCollection<T> events)
        {
            // Waits up to five seconds for the next event from another thread, failing with "no
            // event" instead of hanging.
            Assert.True(events.TryTake(out T item, 5000), "no event");
            return item;
        }

        private static void Until(Func<bool> condition)
        {
            // Polls for up to five seconds, for state that changes without raising an event the
            // test could wait on.
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        private static RemotePeripheral Pad(string id, params Guid[] serviceUuids)
        {
            // Each pad is created with the flags true, false, false, a combination that the client
            // lists; the command service gets the command characteristic, and any other service,
            // even a random one, gets the keepalive characteristic.
            var peripheral = BluetoothAir.AddPeripheral(id, "Pad", true, false, false);
            foreach (var service in serviceUuids)
                peripheral.AddService(service, service == GattServiceUuidHelper.CommandServiceUuid ? CommandChar : KeepaliveChar);
            return peripheral;
        }

        [Fact]
        public void GattContextSwitchesAndReadsTheRadioThroughTheHelper()
        {
            var context = new GattContext();

            // Turning the radio off and then on checks that IsBluetoothAvailable follows both
            // changes.
            Assert.True(context.SetBluetoothStateAsync(false));
            Assert.False(context.IsBluetoothAvailable());
            Assert.True(context.SetBluetoothStateAsync(true));
            Assert.True(context.IsBluetoothAvailable());
            Assert.True(context.IsLowEnergySupported && context.IsPeripheralRoleSupported && context.IsCentralRoleSupported);
        }

        [Fact]
        public void ServerCreatesNoServicesWhileBluetoothIsOff()
        {
            // The constructor switched Bluetooth on, so it is turned off here before the server is
            // built.
            Assert.True(new GattContext().SetBluetoothStateAsync(false));

            var server = new GattServerContext();

            Assert.Empty(server.CreatedServices);
            Assert.False(server.IsConnected);
        }

        [Fact]
        public async Task ServerPublishesStopsAndDisposesBothServices()
        {
            var server = new GattServerContext();
            // Both services exist from construction, in this order, but nothing is published yet,
            // so the first subscription below fails.
            Assert.Equal(new[] { GattServiceUuidHelper.CommandServiceUuid.ToString(), GattServiceUuidHelper.KeepaliveServiceUuid.ToString() }, server.CreatedServices.Keys);
            Assert.False(BluetoothAir.AddCentral("kb-1", "Pad").Subscribe(CommandChar));

            Assert.True(server.StartPublishAdvertisement());
            Assert.All(server.CreatedServices.Values, s => Assert.True(s.IsPublishing));
            Assert.True(BluetoothAir.AddCentral("kb-2", "Pen").Subscribe(KeepaliveChar));

            server.StopPublishAdvertisement();
            Assert.All(server.CreatedServices.Values, s => Assert.False(s.IsPublishing));
            Assert.False(BluetoothAir.AddCentral("kb-3", "Ink").Subscribe(CommandChar));

            server.Dispose();
            Assert.Empty(server.CreatedServices);
            // After Dispose the services are gone, and a command write answers false instead of
            // throwing.
            Assert.False(await server.WriteCommandAsync(new byte[] { 1 }));
        }

        [Fact]
        public void ServerReportsEachCentralOnceActiveOnBothCharacteristics()
        {
            var server = PublishingServer();
            var connected = new List<string>();
            var disconnected = new List<string>();
            server.ClientConnected += (s, e) => connected.Add(e.Device.Id + "/" + e.Device.Name);
            server.ClientDisconnected += (s, e) => disconnected.Add(e.Device.Id);

            var first = BluetoothAir.AddCentral("kb-1", "Pad");
            Assert.True(first.Subscribe(CommandChar));
            first.SetSessionStatus(GattSessionStatus.Active);
            // Being subscribed to one characteristic with an Active session is not enough to be
            // reported as connected.
            Assert.Empty(connected);
            // Its session is Active already, so subscribing to the second one connects it.
            Assert.True(first.Subscribe(KeepaliveChar));
            Assert.Equal(new[] { "kb-1/Pad" }, connected);
            Assert.True(server.IsConnected);
            // With one central connected, the answer is its id.
            Assert.Equal("kb-1", server.GetConnectedSubscribedClient());

            var second = Keyboard("kb-2", "Pen");
            Assert.Equal(new[] { "kb-1/Pad", "kb-2/Pen" }, connected);

            // While the other keyboard stays connected, a leaving one raises nothing.
            first.Unsubscribe(CommandChar);
            Assert.Empty(disconnected);
            Assert.Equal("kb-2", server.GetConnectedSubscribedClient());

            // Closing the session disconnects kb-2 even though both of its subscriptions remain,
            // and because it was the last connected central, ClientDisconnected is raised this
            // time.
            second.SetSessionStatus(GattSessionStatus.Closed);
            Assert.Equal(new[] { "kb-2" }, disconnected);
            Assert.False(server.IsConnected);
            // With no central connected, the answer is an empty string rather than null.
            Assert.Equal("", server.GetConnectedSubscribedClient());

            // A central that has left the air is still reported when it unsubscribes.
            var gone = Keyboard("kb-3", "Ink");
            BluetoothAir.Clear();
            server.StopPublishAdvertisement();
            Assert.True(server.StartPublishAdvertisement());
            gone.Unsubscribe(KeepaliveChar);
            Assert.Equal(new[] { "kb-2", "kb-3" }, disconnected);
        }

        [Fact]
        public async Task ServerParsesWritesAndAcknowledgesPartsToTheSenderOnly()
        {
            var server = PublishingServer();
            var values = new BlockingCollection<ValueChangedEventArgs>();
            server.CharacteristicValueChanged += (s, e) => values.Add(e);
            var keyboard = Keyboard("kb-1", "Pad");
            var other = Keyboard("kb-2", "Pen");

            await keyboard.WriteAsync(CommandChar, MetadataTests.Message1001("Pad", "kb-1", 2), true);
            // The parsed message carries the id of the central that wrote it.
            var hello = Next(values);
            Assert.Equal("kb-1", hello.Device.Id);
            Assert.Equal("Pad", Assert.IsType<KbBLEMessage1001>(hello.Message).DeviceName);

            var payload = MetadataTests.Latexs("x^2$$y");
            // The payload is split over parts 9 and 10, with the flags true and then false; the
            // first part raises no value change of its own.
            await keyboard.WriteAsync(KeepaliveChar, MetadataTests.Part(0x1005, 9, true, payload.Take(5).ToArray()), false);
            Until(() => keyboard.Notified(CommandChar).Count == 1);
            // The acknowledgement is 1, the type 0x1005 with its high byte first, the part number
            // 9 and then 0, and it goes only to the writer's command characteristic.
            Assert.Equal(new byte[] { 1, 0x10, 0x05, 9, 0 }, keyboard.Notified(CommandChar)[0]);
            Assert.Empty(other.Notified(CommandChar));

            await keyboard.WriteAsync(KeepaliveChar, MetadataTests.Part(0x1005, 10, false, payload.Skip(5).ToArray()), false);
            // Joining the two parts gives back the two formulas x^2 and y.
            Assert.Equal(new[] { "x^2", "y" }, Assert.IsType<KbBLEMessage1005>(Next(values).Message).Latexs);
            // Two parts produced exactly one value change.
            Assert.Empty(values);
        }

        [Fact]
        public async Task ServerNotifiesAllOrOneAndAnswersReads()
        {
            var server = PublishingServer();
            var first = Keyboard("kb-1", "Pad");
            var second = Keyboard("kb-2", "Pen");

            // A command write with no id notifies every subscribed central, while a keepalive
            // write with an id notifies only kb-2.
            Assert.True(await server.WriteCommandAsync(new byte[] { 7, 7 }));
            Assert.True(await server.WriteKeepaliveAsync(new byte[] { 5 }, "kb-2"));

            Assert.Equal(new byte[] { 7, 7 }, Assert.Single(first.Notified(CommandChar)));
            Assert.Equal(new byte[] { 7, 7 }, Assert.Single(second.Notified(CommandChar)));
            Assert.Empty(first.Notified(KeepaliveChar));
            Assert.Equal(new byte[] { 5 }, Assert.Single(second.Notified(KeepaliveChar)));
            // Reading the command characteristic gives the bytes just notified on it; TimeoutAfter
            // fails the test if the read takes longer than five seconds.
            Assert.Equal(new byte[] { 7, 7 }, await first.ReadAsync(CommandChar).TimeoutAfter());
        }

        [Fact]
        public void ClientListsQualifyingDevicesAndStopsAfterEnumeration()
        {
            var client = new GattClientContext();
            var added = new BlockingCollection<string>();
            var removed = new BlockingCollection<string>();
            client.BluetoothLEDeviceRemoved += (s, e) => removed.Add(e.Device.Id);
            var held = BluetoothAir.AddPeripheral("p-held", "Held", false, false, false);
            var gone = BluetoothAir.AddPeripheral("p-gone", "Gone", true, false, false);
            var pad = BluetoothAir.AddPeripheral("p-1", "Pad", true, false, false);
            BluetoothAir.AddPeripheral("p-2", "Pen", false, false, true);
            BluetoothAir.AddPeripheral("p-3", "Ink", false, true, false);
            // With all three flags false, Far is never listed; Held is listed only after the
            // update in the handler sets its first flag.
            BluetoothAir.AddPeripheral("p-4", "Far", false, false, false);
            client.BluetoothLEDeviceAdded += (s, e) =>
            {
                added.Add(e.Device.Id + "/" + e.Device.Name);
                // Updates and removals that arrive while the watcher still enumerates.
                if (e.Device.Id == "p-1")
                {
                    held.Update(true, false, false);
                    gone.Remove();
                }
            };

            client.StartEnumeration();

            // There are five additions, p-1, p-2, p-3, p-gone and Held after its update, and one
            // removal, p-gone.
            Until(() => added.Count == 5 && removed.Count == 1);
            // The ids are sorted before comparing, so the order of the events does not matter.
            Assert.Equal(new[] { "p-1/Pad", "p-2/Pen", "p-3/Ink", "p-gone/Gone", "p-held/Held" }, added.OrderBy(a => a));
            Assert.Equal("p-gone", removed.Single());
            // Four devices remain: the five that were added, less p-gone.
            Until(() => client.BluetoothLEDevices.Count == 4);
            // IsContinue stays true even though the watcher has stopped.
            Assert.True(client.IsContinue);

            // The watcher stopped when enumeration completed, so this removal is not seen.
            pad.Remove();
            Assert.Contains("p-1", client.BluetoothLEDevices.Keys);

            client.ClearAllDevices();
            Assert.Empty(client.BluetoothLEDevices);
        }

        [Fact]
        public async Task ClientConnectsReceivesNotificationsAndDisconnects()
        {
            // p-1 offers both services plus an unrelated one, while p-half offers only the command
            // service; both pads are listed.
            var pad = Pad("p-1", GattServiceUuidHelper.CommandServiceUuid, GattServiceUuidHelper.KeepaliveServiceUuid, Guid.NewGuid());
            Pad("p-half", GattServiceUuidHelper.CommandServiceUuid);
            var client = new GattClientContext();
            var events = new BlockingCollection<string>();
            var values = new BlockingCollection<ValueChangedEventArgs>();
            client.ClientConnected += (s, e) => events.Add("connected " + e.Device.Id);
            client.ClientDisconnected += (s, e) => events.Add("disconnected " + e.Device.Id);
            client.CharacteristicValueChanged += (s, e) => values.Add(e);
            client.StartEnumeration();
            Until(() => client.BluetoothLEDevices.Count == 2);

            Assert.True(await client.ConnectAsync("p-1"));
            Assert.Equal("connected p-1", Next(events));

            pad.Notify(KeepaliveChar, MetadataTests.Message1001("Pad", "p-1", 3));
            var value = Next(values);
            // The value event carries both the id and the name of the connected device.
            Assert.Equal(("p-1", "Pad"), (value.Device.Id, value.Device.Name));
            Assert.Equal(3, Assert.IsType<KbBLEMessage1001>(value.Message).DeviceType);

            // Listing the devices anew keeps the connection.
            client.StartEnumeration();
            pad.Notify(KeepaliveChar, MetadataTests.Message1001("Pad", "p-1", 4));
            Assert.Equal(4, Assert.IsType<KbBLEMessage1001>(Next(values).Message).DeviceType);

            // Dropping from the peripheral's side raises ClientDisconnected, and a later
            // Disconnect from the client raises it again for the same device and clears Device.
            pad.Drop();
            Assert.Equal("disconnected p-1", Next(events));
            client.Disconnect();
            Assert.Equal("disconnected p-1", Next(events));
            Assert.Null(client.Device);

            // p-half, which lacks the keepalive service, fails to connect, an unknown id also
            // gives false, and an empty id throws ArgumentNullException.
            Assert.False(await client.ConnectAsync("p-half"));
            Assert.False(await client.ConnectAsync("unknown"));
            await Assert.ThrowsAsync<ArgumentNullException>(() => client.ConnectAsync(""));
            client.Dispose();
            // Dispose also empties the device list.
            Assert.Empty(client.BluetoothLEDevices);
        }
    }

    internal static class TaskExtensions
    {
        public static async Task<T> TimeoutAfter<T>(this Task<T> task)
        {
            // WhenAny returns whichever task finishes first: if the five-second delay wins,
            // Assert.Same fails; otherwise the task is awaited for its result or its exception.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            return await task;
        }
    }
}
