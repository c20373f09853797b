/*
 * Runs a Bluetooth LE GATT server that hosts a command service and a keepalive service, and turns
 * their per-characteristic session and write events into client-level events. Construction creates
 * and initializes the services and hooks each characteristic's connect, disconnect and
 * value-changed events; advertising is started and stopped separately through the publish methods.
 * All state lives in CreatedServices, keyed by service UUID string, and the per-device session
 * tables there decide whether a client counts as connected. Writes reach a service through the
 * same key. Dispose unhooks the handlers, stops advertising and empties the dictionary, so later
 * writes return false.
 */
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace GarneLor.Bluetooth.LE
{
    using GarneLor.Metadata;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class GattServerContext : GattContext, IDisposable
    {
        #region Event
        /// <summary>
        /// Raised only when a device holds an active session on enough services to reach
        /// CHAR_COUNT, not on each characteristic's own connect.
        /// </summary>
        public event EventHandler<BluetoothConnectionEventArgs> ClientConnected;
        /// <summary>
        /// Raised on the first characteristic disconnect report for a device, and only when no
        /// other client is left fully connected.
        /// </summary>
        public event EventHandler<BluetoothDisconnectionEventArgs> ClientDisconnected;
        /// <summary>
        /// Raised only for fully assembled messages; partial ones are acknowledged to their sender
        /// and not surfaced.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> CharacteristicValueChanged;
        #endregion

        #region Properties
        public bool IsConnected
        {
            // Recomputed on each read by scanning every service's session table, so it can change
            // between reads.
            get { return GetConnected(); }
        }

        /// <summary>
        /// Keys are the UUID ToString form, and the write methods look services up by that same
        /// form. CreateKbServices is public, and calling it again throws on the duplicate key
        /// inside its try, which only logs and skips InitServices.
        /// </summary>
        public Dictionary<string, GenericGattService> CreatedServices { get; set; } = new Dictionary<string, GenericGattService>();
        #endregion

        #region Constructor
        public GattServerContext()
        {
            // If Bluetooth is unavailable, the dictionary stays empty and construction still
            // completes without an exception.
            CreateKbServices();
        }
        #endregion

        #region Method
        public void CreateKbServices()
        {
            try
            {
                if (IsBluetoothAvailable() == false)
                {
                    Logger.Warn("Bluetooth LE is not supported or disabled");
                    return;
                }

                // Context is set here, before InitServices, so it is already in place when each
                // service's Init runs.
                CreatedServices.Add(GattServiceUuidHelper.CommandServiceUuid.ToString(), new KbCommandGattService() { Context = this });
                CreatedServices.Add(GattServiceUuidHelper.KeepaliveServiceUuid.ToString(), new KbKeepaliveGattService() { Context = this });

                InitServices();
            }
            catch (Exception ex)
            {
                Logger.Error("GattClientContext::CreateKbServices", ex);
            }
        }
        #region private method
        private void InitServices()
        {
            foreach(var generic in CreatedServices.Values)
            {
                // Services are initialized one at a time, blocking the calling thread, which is
                // the constructor on first use.
                var task = generic.Init();
                task.Wait(TimeSpan.FromSeconds(60));
                // A service whose Init returns false stays in the dictionary but gets no handlers,
                // so it raises no client events, yet StartPublishAdvertisement still starts it.
                if (task.Result)
                {
                    generic.Characteristic.ClientConnected += Characteristic_ClientConnected;
                    generic.Characteristic.ClientDisconnected += Characteristic_ClientDisconnected;
                    generic.Characteristic.CharacteristicValueChanged += Characteristic_CharacteristicValueChanged;
                }
            }
        }
        private void Characteristic_ClientConnected(object sender, BluetoothConnectionEventArgs e)
        {
            string deviceId = e.Device.Id;
            int ready_char_cnt = 0;
            // Each service adds one only if this device has an active session there; a missing
            // entry or an inactive session adds nothing.
            foreach (var generic in CreatedServices.Values)
            {
                if(generic.Characteristic.BluetoothSessions.TryGetValue(deviceId, out GattSession gattSession))
                {
                    if (gattSession.SessionStatus == GattSessionStatus.Active)
                    {
                        ready_char_cnt++;
                    }
                }
            }

            // Example: if CHAR_COUNT is 2, the first characteristic's connect sees one active
            // session and is ignored, and the second characteristic's connect sees two and raises
            // the event.
            if (ready_char_cnt == GattServiceUuidHelper.CHAR_COUNT)
            {
                Logger.Debug("ClientConnected:" + e.Device.Id);
                ClientConnected?.Invoke(this, e);
            }
        }
        private void Characteristic_ClientDisconnected(object sender, BluetoothDisconnectionEventArgs e)
        {
            string deviceId = e.Device.Id;
            int closed_char_cnt = 0;
            foreach (var generic in CreatedServices.Values)
            {
                if (generic.Characteristic.BluetoothSessions.TryGetValue(deviceId, out GattSession gattSession))
                {
                    // Sessions are disposed and dropped from every service on the first report, so
                    // a later report for the same device from another characteristic finds
                    // nothing.
                    gattSession.Dispose();
                    generic.Characteristic.BluetoothSessions.Remove(deviceId);
                    // Counts only the services that still held the session, so the first report
                    // of a leaving client raises the event and later ones do not. The event then
                    // hinges on IsConnected, so it is suppressed while any other client is still
                    // fully connected.
                    closed_char_cnt++;
                }
            }

            // IsConnected is read after the removals above, so the leaving device no longer counts
            // toward it.
            if (closed_char_cnt == GattServiceUuidHelper.CHAR_COUNT && IsConnected == false)
            {
                ClientDisconnected?.Invoke(this, e);
            }
        }
        private void Characteristic_CharacteristicValueChanged(object sender, GattCharacteristicValueChangedEventArgs e)
        {
            byte[] val = e.Value;

            // A null result is treated as an error and only logged.
            KbBLEMessage message = BLEMessageBuilder.CreateBLEMessage(val);
            if(message != null && message.IsCompleted)
            {
                Logger.Info($"Value changed, completed message:{message.Command:X}, seq:{message.SequenceID}, length:{val.Length}");
                // The device is wrapped with an empty name, so subscribers get only its id.
                CharacteristicValueChanged?.Invoke(this, new ValueChangedEventArgs(new KbBluetoothDevice(e.DeviceId, "" ), message));
            }
            else if (message != null && message.IsCompleted == false)
            {
                // A partial message is acknowledged with OK to the sender only. The task
                // is not awaited, so this handler returns before the notification is sent.
                WriteCommandAsync(BackPackage.Response(ErrorCode.OK, message), e.DeviceId);
                Logger.Info($"Value changed, uncomplete message:{message.Command:X}, seq:{message.SequenceID}, length:{val.Length}");
            }
            else
            {
                Logger.Error($"Value changed, message error");
            }
        }
        #endregion
        public string GetConnectedSubscribedClient()
        {
            try
            {
                if (CreatedServices.Count > 0)
                {
                    // Only devices present in the first service's table are candidates, so a
                    // client seen only on other services is never returned.
                    KeyValuePair<string, GenericGattService> first = CreatedServices.First();
                    foreach (var device in first.Value.Characteristic.BluetoothSessions.Keys)
                    {
                        int ready_char_cnt = 0;
                        foreach (var generic in CreatedServices.Values)
                        {
                            if(generic.Characteristic.BluetoothSessions.TryGetValue(device, out GattSession gattSession))
                            {
                                if (gattSession.SessionStatus == GattSessionStatus.Active)
                                {
                                    ready_char_cnt++;
                                }
                            }
                            else
                            {
                                // A service with no session for the device counts as ready, unlike
                                // in Characteristic_ClientConnected. Example: active in the first
                                // service and absent from the second gives 2.
                                ready_char_cnt++;
                            }
                        }

                        // The first match in dictionary order wins. An empty string comes back
                        // when nothing matches, when there are no services, or after an exception.
                        if (ready_char_cnt == GattServiceUuidHelper.CHAR_COUNT)
                        {
                            return device;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GattServerContext::SubscribedClient", ex);
            }

            return "";
        }
        /// <summary>
        /// Applies the same test as GetConnectedSubscribedClient, but reports whether any device
        /// passes rather than which one.
        /// </summary>
        private bool GetConnected()
        {
            try
            {
                if (CreatedServices.Count > 0)
                {
                    KeyValuePair<string, GenericGattService> first = CreatedServices.First();
                    foreach (var device in first.Value.Characteristic.BluetoothSessions.Keys)
                    {
                        int ready_char_cnt = 0;
                        foreach (var generic in CreatedServices.Values)
                        {
                            if (generic.Characteristic.BluetoothSessions.TryGetValue(device, out GattSession gattSession))
                            {
                                if (gattSession.SessionStatus == GattSessionStatus.Active)
                                {
                                    ready_char_cnt++;
                                }
                            }
                            else
                            {
                                ready_char_cnt++;
                            }
                        }

                        if(ready_char_cnt == GattServiceUuidHelper.CHAR_COUNT)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GattServerContext::GetConnected", ex);
            }
            return false;
        }
        public async Task<bool> WriteCommandAsync(byte[] data)
        {
            // Returns false without sending when the command service is absent, as after Dispose
            // or when Bluetooth was unavailable.
            if (CreatedServices.TryGetValue(GattServiceUuidHelper.CommandServiceUuid.ToString(), out GenericGattService generic))
            {
                return await generic.Characteristic.UpdateValueWithNoify(data);
            }

            return false;
        }
        /// <summary>
        /// Sends to a single device id. Characteristic_CharacteristicValueChanged uses this to
        /// acknowledge partial messages to their sender.
        /// </summary>
        public async Task<bool> WriteCommandAsync(byte[] data, string deviceId)
        {
            if (CreatedServices.TryGetValue(GattServiceUuidHelper.CommandServiceUuid.ToString(), out GenericGattService generic))
            {
                return await generic.Characteristic.UpdateValueWithNoify(data, deviceId);
            }

            return false;
        }
        public async Task<bool> WriteKeepaliveAsync(byte[] data)
        {
            // Routes like WriteCommandAsync, but through the keepalive service.
            if (CreatedServices.TryGetValue(GattServiceUuidHelper.KeepaliveServiceUuid.ToString(), out GenericGattService generic))
            {
                return await generic.Characteristic.UpdateValueWithNoify(data);
            }

            return false;
        }
        public async Task<bool> WriteKeepaliveAsync(byte[] data, string deviceId)
        {
            if (CreatedServices.TryGetValue(GattServiceUuidHelper.KeepaliveServiceUuid.ToString(), out GenericGattService generic))
            {
                return await generic.Characteristic.UpdateValueWithNoify(data, deviceId);
            }

            return false;
        }
        public bool StartPublishAdvertisement()
        {
            try
            {
                if (CreatedServices.Count == 0)
                {
                    // Does nothing when the dictionary is empty after Dispose or an unavailable
                    // adapter, so no service is started and false is returned.
                    InitServices();
                }

                foreach (var service in CreatedServices.Values)
                {
                    // Services already publishing are skipped, so repeated calls do not start them
                    // again.
                    if (service.IsPublishing == false)
                    {
                        service.Start();
                    }
                }

                Logger.Debug("Start publish advertisement...");

                // Reports only that services exist; nothing about whether Start succeeded is
                // checked.
                return CreatedServices.Count > 0;
            }
            catch (Exception ex)
            {
                Logger.Error("GattClientContext::StartPublishAdvertisement", ex);
            }

            return false;
        }
        public void StopPublishAdvertisement()
        {
            try
            {
                // With an empty dictionary this does nothing and logs nothing.
                if (CreatedServices.Count > 0)
                {
                    foreach (var service in CreatedServices.Values)
                    {
                        if (service.IsPublishing)
                        {
                            service.Stop();
                        }
                    }

                    Logger.Debug("Stop publish advertisement");
                }
            }
            catch(Exception ex)
            {
                Logger.Error("GattClientContext::StopPublishAdvertisement", ex);
            }
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Handlers are removed before the sessions are disposed, so no later event
                    // from these characteristics reaches this object's handlers.
                    foreach(var generic in CreatedServices.Values)
                    {
                        if(generic.Characteristic != null)
                        {
                            generic.Characteristic.ClientConnected -= Characteristic_ClientConnected;
                            generic.Characteristic.ClientDisconnected -= Characteristic_ClientDisconnected;
                            generic.Characteristic.CharacteristicValueChanged -= Characteristic_CharacteristicValueChanged;
                            // Sessions are disposed but left in their tables; the tables go away
                            // with the services when the dictionary is cleared.
                            foreach (var session in generic.Characteristic.BluetoothSessions)
                            {
                                session.Value.Dispose();
                            }
                        }
                    }

                    // Must run before Clear, because it walks CreatedServices; clearing first
                    // would leave the services publishing.
                    StopPublishAdvertisement();

                    // After this, writes and StartPublishAdvertisement return false, since
                    // InitServices has nothing left to initialize.
                    CreatedServices.Clear();

                    GC.Collect();
                }
                catch(Exception ex)
                {
                    Logger.Error("GattServerContext::Dispose", ex);
                }
            }
        }

        public void Dispose()
        {
            // A second call finds the dictionary empty and only forces another collection.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
