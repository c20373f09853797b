using GarneLor.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using GarneLor.Metadata;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace GarneLor.Bluetooth.LE
{
    /// <summary>
    /// Provides a generic class that can be used to quickly generate and publish a Gatt Characteristic
    /// with a custom UUID and given set of properties
    /// </summary>
    public abstract class GenericGattCharacteristic
    {
        //
        // Events
        //

        /// <summary>
        /// Gets raised when a client session with the gatt server becomes active
        /// </summary>
        public event EventHandler<BluetoothConnectionEventArgs> ClientConnected;

        /// <summary>
        /// Gets raised when a client session with the gatt server is closed or the client unsubscribes
        /// </summary>
        public event EventHandler<BluetoothDisconnectionEventArgs> ClientDisconnected;

        /// <summary>
        /// Gets raised whenever the value of the characteristic gets updated by a write request
        /// </summary>
        public event EventHandler<GattCharacteristicValueChangedEventArgs> CharacteristicValueChanged;

        //
        // Members
        //
        private Dictionary<string, GattSession> _bluetoothSessions = new Dictionary<string, GattSession>();
        private GattLocalCharacteristic characteristic;
        private IBuffer value;

        /// <summary>
        /// Returns sessions provided by clients connected to this characteristic
        /// </summary>
        public Dictionary<string, GattSession> BluetoothSessions
        {
            // Exposes the live dictionary, so callers that change it change which sessions this
            // class tracks.
            get { return _bluetoothSessions; }
        }

        /// <summary>
        /// The local gatt characteristic published by this instance
        /// </summary>
        public GattLocalCharacteristic Characteristic
        {
            get
            {
                return this.characteristic;
            }
            set
            {
                if (this.characteristic != value)
                {
                    this.characteristic = value;
                }
            }
        }

        /// <summary>
        /// Returns the GenericGattService which this characteristic is part of
        /// </summary>
        public GenericGattService ParentService { get; private set; }

        /// <summary>
        /// The value of the characteristic to publish to clients
        /// </summary>
        public IBuffer Value
        {
            get { return this.value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                }
            }
        }

        ///
        /// Constructors and Setup Methods - register for incoming events to service local characteristic
        ///

        /// <summary>
        /// Instantiates a new generic gatt characteristic
        /// </summary>
        /// <param name="characteristic">The properties this characteristic should expose</param>
        /// <param name="service">The service hosting this characteristic</param>
        public GenericGattCharacteristic(GattLocalCharacteristic characteristic, GenericGattService service)
        {
            // Handlers below are chosen from the properties of this characteristic at construction
            // time.
            Characteristic = characteristic;
            ParentService = service;

            // register incoming events on local characteristic
            if (Characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Read))
            {
                Characteristic.ReadRequested += Characteristic_ReadRequested;
            }

            if (Characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse)
            || Characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write))
            {
                // Either write flavour routes to the same handler; the write option is checked
                // when responding.
                Characteristic.WriteRequested += Characteristic_WriteRequested;
            }
            // always track connected clients
            Characteristic.SubscribedClientsChanged += Characteristic_SubscribedClientsChanged;
        }

        /// <summary>
        /// Updates the value of the characteristic locally on the server
        /// </summary>
        /// <param name="data"></param>
        public virtual void UpdateValue(Byte[] data)
        {
            // Stores the value only; subscribers are not told until NotifyValue is called.
            this.Value = GattServicesHelper.ConvertValueToBuffer(data);
        }

        /// <summary>
        /// Stores the data, then notifies every subscribed client; returns false if not publishing,
        /// if the characteristic has neither Notify nor Indicate, or if any client's notification
        /// fails.
        /// </summary>
        public virtual async Task<Boolean> UpdateValueWithNoify(Byte[] data)
        {
            Logger.Debug($"Notify, Uuid:{this.Characteristic.Uuid}, {BitConverter.ToString(data)}");
            // assign to local property
            this.UpdateValue(data);
            // notify connected clients
            return await NotifyValue();
        }

        /// <summary>
        /// Stores the data, then notifies only the client with this device id, or all clients if
        /// that id is not subscribed.
        /// </summary>
        public virtual async Task<Boolean> UpdateValueWithNoify(Byte[] data, String deviceId)
        {
            // assign to local property
            this.UpdateValue(data);
            // notify connected clients
            return await NotifyValue(deviceId);
        }

        ///
        /// GattLocalCharacteristic event callbacks
        ///

        /// <summary>
        /// Will be called whenever the set of clients subscribed to this characteristic changes
        /// </summary>
        /// <param name="sender">The local characteristic generating the raised event</param>
        /// <param name="args">Additional event args</param>
        protected virtual async void Characteristic_SubscribedClientsChanged(GattLocalCharacteristic sender, object args)
        {
            // Orphans are gathered into a separate set first because removing entries from
            // BluetoothSessions while enumerating it would throw InvalidOperationException.
            // The session status callback can run on another thread, so every access to the
            // sessions is made under their lock.
            HashSet<String> orphanDeviceIds = new HashSet<String>();
            lock (_bluetoothSessions)
            {
                foreach (KeyValuePair<String, GattSession> session in BluetoothSessions)
                {
                    // collect sessions which are obviously no longer connected
                    if (!sender.SubscribedClients.Any(s => s.Session.DeviceId.Id == session.Key))
                    {
                        orphanDeviceIds.Add(session.Key);
                    }
                }
            }

            foreach (String deviceId in orphanDeviceIds)
            {
                var device = await BluetoothLEDevice.FromIdAsync(deviceId);
                // fire client disconnected event first
                if (ClientDisconnected != null)
                {
                    // Raised before the session is removed, so handlers can still find the device
                    // in BluetoothSessions. A client that has gone away is no longer found, and is
                    // reported without a name.
                    ClientDisconnected(this, new BluetoothDisconnectionEventArgs(new KbBluetoothDevice(deviceId, device?.Name)));
                }

                // remove orphan session
                lock (_bluetoothSessions) BluetoothSessions.Remove(deviceId);
            }

            foreach (GattSubscribedClient subscribedDevice in sender.SubscribedClients)
            {
                // assign new sessions to devices
                String deviceId = subscribedDevice.Session.DeviceId.Id;
                // Sessions enter BluetoothSessions when they are Active: a session that is Active
                // already is tracked here, any other once Session_SessionStatusChanged reports it.
                bool isTracked;
                lock (_bluetoothSessions) isTracked = BluetoothSessions.ContainsKey(deviceId);
                if (!isTracked)
                {
                    // track connections if a remote device connects; detached first, so that
                    // repeated changes attach the handler only once
                    subscribedDevice.Session.SessionStatusChanged -= Session_SessionStatusChanged;
                    subscribedDevice.Session.SessionStatusChanged += Session_SessionStatusChanged;
                    if (subscribedDevice.Session.SessionStatus == GattSessionStatus.Active)
                    {
                        lock (_bluetoothSessions) _bluetoothSessions[deviceId] = subscribedDevice.Session;
                        var device = await BluetoothLEDevice.FromIdAsync(deviceId);
                        ClientConnected?.Invoke(this, new BluetoothConnectionEventArgs(new KbBluetoothDevice(deviceId, device?.Name)));
                    }
                }
            }
        }

        /// <summary>
        /// Triggered when session state with a remote device gets changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void Session_SessionStatusChanged(GattSession sender, GattSessionStatusChangedEventArgs args)
        {
            var device = await BluetoothLEDevice.FromIdAsync(sender.DeviceId.Id);

            // Any status other than Active raises ClientDisconnected, but the session stays in
            // BluetoothSessions; it is only removed once the client is gone from
            // SubscribedClients.
            if (args.Status == GattSessionStatus.Active)
            {
                // Save session to devices dictionary
                lock (_bluetoothSessions) _bluetoothSessions[sender.DeviceId.Id] = sender;

                // fire on session created
                ClientConnected?.Invoke(this, new BluetoothConnectionEventArgs(new KbBluetoothDevice(sender.DeviceId.Id, device?.Name)));
            }
            else
            {
                // fire session closed
                ClientDisconnected?.Invoke(this, new BluetoothDisconnectionEventArgs(new KbBluetoothDevice(sender.DeviceId.Id, device?.Name)));
            }
        }

        /// <summary>
        /// Will be called whenever a read request is invoked by any client for this characteristic
        /// </summary>
        /// <param name="sender">The local characteristic generating the raised event</param>
        /// <param name="args">Additional event args</param>
        private async void Characteristic_ReadRequested(GattLocalCharacteristic sender, GattReadRequestedEventArgs args)
        {
            // The deferral keeps the read request open across the awaits below; the client gets no
            // reply until it is completed.
            var deferral = args.GetDeferral();

            // callback local ogic
            Logger.Debug($"({GetType()})Entering base.Characteristic_ReadRequested");
            await Task.Run(async () =>
            {
                GattReadRequest request = await args.GetRequestAsync();
                Logger.Debug($"Characteristic_ReadRequested - Length {request.Length}, State: {request.State}, Offset: {request.Offset}");
                // An override that returns true is expected to respond itself; on false the base
                // replies with the stored Value.
                if (!ReadRequested(args.Session, request))
                {
                    // send most recent gatt value
                    request.RespondWithValue(this.Value);
                }
                deferral.Complete();
            });
        }

        /// <summary>
        /// Handles a read request coming in from a GattSession connected to this characteristic
        /// Implement this method in your characteristic logic to handle a read request
        /// </summary>
        /// <param name="session">The GattSession this request is originated in</param>
        /// <param name="request">The GattReadRequest data</param>
        /// <returns>true if valid and accepted, false otherwise</returns>
        protected virtual Boolean ReadRequested(GattSession session, GattReadRequest request) { return false;  }

        /// <summary>
        /// Will be called whenever a write request is called by any client
        /// </summary>
        /// <param name="sender">The local characteristic generating the raised event</param>
        /// <param name="args">Additional event args</param>
        private async void Characteristic_WriteRequested(GattLocalCharacteristic sender, GattWriteRequestedEventArgs args)
        {
            var deferral = args.GetDeferral();
            await Task.Run(async () =>
            {
                // callback local ogic
                GattWriteRequest request = await args.GetRequestAsync();
                // Same contract as reads: true means the override handled the request, false lets
                // the base store the written buffer and respond.
                bool handled = WriteRequested(args.Session, request);

                byte[] data = null;
                if (!handled)
                {
                    this.Value = request.Value;
                    // A write without response expects no reply, so Respond is only called for
                    // WriteWithResponse.
                    if (request.Option == GattWriteOption.WriteWithResponse)
                    {
                        request.Respond();
                    }
                }

                // The bytes come from this.Value rather than the request, so when an override
                // handles the write, the event reports whatever Value it left behind.
                CryptographicBuffer.CopyToByteArray(this.Value, out data);
                if (data == null)
                {
                    Logger.Warn("Characteristic_WriteRequested: Value after write complete was NULL");
                }
                else
                {
                    Logger.Debug($"WriteRequested, Uuid:{this.Characteristic.Uuid}, data:{data.Length}");
                }

                // Completed before the event is raised, so slow CharacteristicValueChanged
                // handlers do not hold up the reply to the client.
                deferral.Complete();

                // The change event fires only when the copy yielded a byte array.
                if (data != null)
                {
                    // callback to service to handle data change
                    this.CharacteristicValueChanged?.Invoke(this, new GattCharacteristicValueChangedEventArgs(data, args.Session.DeviceId.Id));
                }
            });
        }

        /// <summary>
        /// Handles a write request coming in from a GattSession connected to this characteristic
        /// Implement this method in your characteristic logic to handle a write request
        /// </summary>
        /// <param name="session">The GattSession this request is originated in</param>
        /// <param name="request">The GattWriteRequest data</param>
        /// <returns>true if valid and accepted, false otherwise</returns>
        protected virtual Boolean WriteRequested(GattSession session, GattWriteRequest request) { return false; }

        /// <summary>
        /// Tells the characteristic to notify to all subscribed clients subscribing to it the new value it holds
        /// Note: for this to work the characteristic must a) have notify enabled and b) have a client subscribing
        /// </summary>
        public virtual async Task<Boolean> NotifyValue()
        {
            // While the parent service is not publishing, nothing is sent and false is returned.
            if (!this.ParentService.IsPublishing)
                return false;

            // Either Notify or Indicate is enough; one NotifyValueAsync call serves both kinds of
            // subscription.
            var canNotify = this.Characteristic.CharacteristicProperties
                .HasFlag(GattCharacteristicProperties.Notify);
            var canIndicate = this.Characteristic.CharacteristicProperties
                .HasFlag(GattCharacteristicProperties.Indicate);

            if (canNotify || canIndicate)
            {
                Logger.Debug($"NotifyValue executing: Notify:{canNotify}, Indicate:{canIndicate}");
                var execResult = await this.Characteristic.NotifyValueAsync(this.Value);

                // With no subscribers the result is empty and the method returns true.
                foreach (var subscribedDevice in execResult)
                {
                    // check if the devices notifcations succeeded (if present)
                    Logger.Debug($"NotifyValue executed: deviceId:{subscribedDevice.SubscribedClient.Session.DeviceId.Id}, status:{subscribedDevice.Status}");
                    // The value was already sent to every client; this stops at the first failed
                    // status only when reporting the result.
                    if (subscribedDevice.Status != GattCommunicationStatus.Success)
                    {
                        // notify failed
                        return false;
                    }
                }

                return true;
            }
            else
            {
                Logger.Warn("NotifyValue was called but CharacteristicProperties don't include Notify or Indicate");
                return false;
            }
        }

        public virtual async Task<Boolean> NotifyValue(String deviceId)
        {
            if (!this.ParentService.IsPublishing)
                return false;

            var canNotify = this.Characteristic.CharacteristicProperties
            .HasFlag(GattCharacteristicProperties.Notify);
            var canIndicate = this.Characteristic.CharacteristicProperties
                .HasFlag(GattCharacteristicProperties.Indicate);

            if (canNotify || canIndicate)
            {
                var clients = this.Characteristic.SubscribedClients
                    .Where(c => c.Session.DeviceId.Id == deviceId);
                // If the device has more than one matching subscription, only the first is
                // notified.
                if (clients.Count() > 0)
                {
                    var session = clients.First();
                    var execResult = await this.Characteristic.NotifyValueAsync(this.Value, session);
                    return (execResult.Status == GattCommunicationStatus.Success);
                }
                else
                {
                    Logger.Warn($"NotifyValue was called but subscribed client {deviceId} not find");
                    // An unknown or unsubscribed deviceId falls back to notifying all subscribers,
                    // so the result then reflects the broadcast.
                    return await NotifyValue();
                }
            }
            else
            {
                Logger.Warn("NotifyValue was called but CharacteristicProperties don't include Notify or Indicate");
                return false;
            }
        }
    }
}
