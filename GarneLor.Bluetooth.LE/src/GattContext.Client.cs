/*
 * Discovers Bluetooth LE devices with a Windows DeviceWatcher, connects to one of them and relays
 * that connection's events to subscribers of this context. Watcher events sort each device either
 * into BluetoothLEDevices, when it is connectable, connected or paired, or into a private list of
 * other devices, and raise add, update and remove events. Both collections are shared with the
 * caller's threads and guarded by one semaphore. StartEnumeration must come first: it drops any
 * earlier watcher and clears both collections, and the handlers ignore events from any watcher
 * that is no longer current. ConnectAsync picks a device from the dictionary, Disconnect releases
 * it, and Dispose stops, clears and disconnects in that order.
 */
using GarneLor.Metadata;
using GarneLor.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Storage.Streams;

namespace GarneLor.Bluetooth.LE
{
    public partial class GattClientContext : GattContext, IDisposable
    {
        /// <summary>
        /// Query that limits the watcher to association endpoints whose protocol id equals the GUID
        /// given here.
        /// </summary>
        private const string BTLEDeviceWatcherAQSString = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

        // device watcher
        private DeviceWatcher deviceWatcher;

        /// <summary>
        /// Added is raised only for qualifying devices with a non-empty name, Updated only for
        /// devices already in the dictionary that have a name, and Removed with a null name.
        /// </summary>
        public event EventHandler<BluetoothDeviceEventArgs> BluetoothLEDeviceAdded;
        public event EventHandler<BluetoothDeviceEventArgs> BluetoothLEDeviceUpdated;
        public event EventHandler<BluetoothDeviceEventArgs> BluetoothLEDeviceRemoved;
        public event EventHandler<BluetoothConnectionEventArgs> ClientConnected;
        public event EventHandler<BluetoothDisconnectionEventArgs> ClientDisconnected;
        public event EventHandler<ValueChangedEventArgs> CharacteristicValueChanged;

        /// <summary>
        /// Set by ConnectAsync before the connection attempt finishes, so it holds the device even
        /// when Connect returns false; Disconnect disposes it and sets it back to null.
        /// </summary>
        public GattBluetoothLEDevice Device { get; private set; }


        /// <summary>
        /// Dictionary contain GattBluetoothLEDevice
        /// </summary>
        public Dictionary<string, GattBluetoothLEDevice> BluetoothLEDevices { get; set; } = new Dictionary<string, GattBluetoothLEDevice>();

        /// <summary>
        /// Devices reported by the watcher that did not qualify, kept so that a later update that
        /// makes them qualify can move them into BluetoothLEDevices.
        /// </summary>
        private List<DeviceInformation> unusedDevices = new List<DeviceInformation>();

        /// <summary>
        /// Guards both BluetoothLEDevices and unusedDevices. With a count of one it is not
        /// reentrant, so a method holding it must not call another method that waits on it.
        /// </summary>
        private SemaphoreSlim BluetoothLEDevicesLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Holds the flag last passed to StopEnumeration; StartEnumeration sets it back to true.
        /// </summary>
        public bool IsContinue { get; private set; } = true;


        public void StartEnumeration()
        {
            try
            {
                // Drops any earlier watcher first, so its late events fail the sender check in the
                // handlers and cannot mix with the new scan.
                StopEnumeration(true);
                ClearAllDevices();
                IsContinue = true;
                // From contract version 5, the property list also asks for the last-seen time;
                // otherwise both branches build the same kind of watcher.
                if (ApiInformation.IsApiContractPresent("Windows.Foundation.UniversalApiContract", 5))
                {
                    string[] requestedProperties = new string[] {"System.Devices.Aep.Category",
                                                                "System.Devices.Aep.ContainerId",
                                                                "System.Devices.Aep.DeviceAddress",
                                                                "System.Devices.Aep.IsConnected",
                                                                "System.Devices.Aep.IsPaired",
                                                                "System.Devices.Aep.IsPresent",
                                                                "System.Devices.Aep.ProtocolId",
                                                                "System.Devices.Aep.Bluetooth.Le.IsConnectable",
                                                                "System.Devices.Aep.SignalStrength",
                                                                "System.Devices.Aep.Bluetooth.LastSeenTime",
                                                                "System.Devices.Aep.Bluetooth.Le.IsConnectable"};

                    deviceWatcher = DeviceInformation.CreateWatcher(BTLEDeviceWatcherAQSString,
                                                requestedProperties,
                                                DeviceInformationKind.AssociationEndpoint);
                }
                else
                {
                    string[] requestedProperties = new string[] {"System.Devices.Aep.Category",
                                                                "System.Devices.Aep.ContainerId",
                                                                "System.Devices.Aep.DeviceAddress",
                                                                "System.Devices.Aep.IsConnected",
                                                                "System.Devices.Aep.IsPaired",
                                                                "System.Devices.Aep.IsPresent",
                                                                "System.Devices.Aep.ProtocolId",
                                                                "System.Devices.Aep.Bluetooth.Le.IsConnectable",
                                                                "System.Devices.Aep.SignalStrength"};

                    deviceWatcher = DeviceInformation.CreateWatcher(BTLEDeviceWatcherAQSString,
                                                requestedProperties,
                                                DeviceInformationKind.AssociationEndpoint);
                }



                // Handlers are attached before Start so that no event from the first enumeration
                // is missed.
                deviceWatcher.Added += DeviceWatcher_Added;
                deviceWatcher.Updated += DeviceWatcher_Updated;
                deviceWatcher.Removed += DeviceWatcher_Removed;
                deviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
                deviceWatcher.Stopped += DeviceWatcher_Stopped;

                deviceWatcher.Start();
                Logger.Debug("StartEnumeration...");
            }
            catch (Exception ex)
            {
                Logger.Error("StartEnumeration", ex);
            }
        }

        /// <summary>
        /// Stops the watcher and lets go of it, so late events from it are dropped. The flag says
        /// whether enumeration is to go on later.
        /// </summary>
        public void StopEnumeration(bool isContinue)
        {
            IsContinue = isContinue;
            if (deviceWatcher != null)
            {
                // DeviceWatcher.Stop is only valid in the Started or EnumerationCompleted states,
                // so a watcher in any other state is simply dropped.
                if (deviceWatcher.Status == DeviceWatcherStatus.Started || deviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                {
                    deviceWatcher.Stop();
                }
                // The handlers are not detached; clearing the field makes each handler's sender
                // check discard anything this watcher still raises.
                deviceWatcher = null;
            }
        }

        /// <summary>
        /// device watcher add LE device.
        /// Setup device to our management structure, GattBluetoothLEDevice class.
        /// Signal event to UI for add device to list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="deviceInfo"></param>
        private async void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            try
            {
                // Events from a watcher that has been replaced or stopped are ignored.
                if (sender != deviceWatcher)
                {
                    return;
                }

                // This is an async void handler, so the surrounding catch is what keeps an
                // exception from escaping to the caller's context.
                await AddDeviceToList(deviceInfo);
            }
            catch (Exception e)
            {
                Logger.Error("DeviceWatcher_Added: ", e);
            }
        }

        private async void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            DeviceInformation finddevice = null;
            bool addNewDI = false;

            try
            {
                if (sender != deviceWatcher)
                {
                    return;
                }

                try
                {
                    await BluetoothLEDevicesLock.WaitAsync();

                    if (BluetoothLEDevices.TryGetValue(deviceInfoUpdate.Id, out var found))
                    {
                        // The update is applied to the stored entry first; it becomes visible to
                        // subscribers only once the device has a name.
                        found.Update(deviceInfoUpdate);

                        // If name is null, maybe connecting yet.
                        if (string.IsNullOrEmpty(found.DeviceInfo.Name))
                        {
                            // Returning inside the try still releases the semaphore in the finally
                            // block.
                            return;
                        }

                        BluetoothLEDeviceUpdated?.Invoke(this, new BluetoothDeviceEventArgs(new KbBluetoothDevice(found.DeviceInfo.Id, found.DeviceInfo.Name)));
                    }
                    else
                    {
                        // The id is not in the dictionary; it may be in unusedDevices, which the
                        // next block checks.
                        addNewDI = true;
                    }
                }
                finally
                {
                    BluetoothLEDevicesLock.Release();
                }

                if (addNewDI)
                {
                    try
                    {
                        // A second, separate lock section: AddDeviceToList takes the semaphore
                        // itself, so it has to be called after Release.
                        await BluetoothLEDevicesLock.WaitAsync();
                        finddevice = unusedDevices.FirstOrDefault(device => device.Id == deviceInfoUpdate.Id);
                        if (finddevice != default(DeviceInformation))
                        {
                            unusedDevices.Remove(finddevice);
                            // The device is taken out of the list and updated; AddDeviceToList
                            // then decides again. For example, a device first seen with
                            // IsConnectable false and later updated with IsPaired true moves into
                            // the dictionary, while one that still fails the test goes back into
                            // unusedDevices.
                            finddevice.Update(deviceInfoUpdate);
                        }
                    }
                    finally
                    {
                        BluetoothLEDevicesLock.Release();
                    }

                    // An update for an id found in neither collection is dropped.
                    if (finddevice != null)
                    {
                        await AddDeviceToList(finddevice);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("DeviceWatcher_Updated: ", e);
            }
        }

        /// <summary>
        /// device watcher remove LE device.
        /// remove the device in device lists.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="deviceInfoUpdate"></param>
        private async void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
            try
            {
                if (sender != deviceWatcher)
                {
                    return;
                }

                try
                {
                    await BluetoothLEDevicesLock.WaitAsync();

                    if (BluetoothLEDevices.TryGetValue(deviceInfoUpdate.Id, out var found))
                    {
                        BluetoothLEDevices.Remove(deviceInfoUpdate.Id);

                        // The name passed is null because the update object carries only the id
                        // and changed properties.
                        BluetoothLEDeviceRemoved?.Invoke(this, new BluetoothDeviceEventArgs(new KbBluetoothDevice(deviceInfoUpdate.Id, null)));
                    }
                    else
                    {
                        DeviceInformation unusedDevice = unusedDevices.FirstOrDefault(device => device.Id == deviceInfoUpdate.Id);
                        if (unusedDevice != null)
                        {
                            // A non-qualifying device is removed quietly, with no event.
                            unusedDevices.Remove(unusedDevice);
                        }
                    }
                }
                finally
                {
                    BluetoothLEDevicesLock.Release();
                }
            }
            catch (Exception e)
            {
                Logger.Error("DeviceWatcher_Removed: ", e);
            }
        }

        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object e)
        {
            if (sender != deviceWatcher)
            {
                return;
            }

            // After the first enumeration pass the watcher is stopped, so the scan is one-shot;
            // later arrivals and updates are not seen until StartEnumeration is called again.
            StopEnumeration(true);
        }

        /// <summary>
        /// Nothing happens on stop; StopEnumeration has already cleared the reference.
        /// </summary>
        private void DeviceWatcher_Stopped(DeviceWatcher sender, object e)
        {
        }

        private async Task AddDeviceToList(DeviceInformation deviceInfo)
        {
            bool isTargetDevice = false;
            // The wrapper is built before the device is tested, so the non-qualifying branch
            // disposes it again.
            GattBluetoothLEDevice bluetoothLEDevice = new GattBluetoothLEDevice(deviceInfo, this);

            // A device qualifies if any one of the three flags is true. A property missing from
            // the dictionary, or one without a value, counts as false.
            if ((deviceInfo.Properties.Keys.Contains("System.Devices.Aep.Bluetooth.Le.IsConnectable") && deviceInfo.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"] is true) ||
                (deviceInfo.Properties.Keys.Contains("System.Devices.Aep.IsConnected") && deviceInfo.Properties["System.Devices.Aep.IsConnected"] is true) ||
                (deviceInfo.Properties.Keys.Contains("System.Devices.Aep.IsPaired") && deviceInfo.Properties["System.Devices.Aep.IsPaired"] is true))
            {
                isTargetDevice = true;
            }

            if (isTargetDevice)
            {
                try
                {
                    await BluetoothLEDevicesLock.WaitAsync();

                    // An id already in the dictionary keeps its first entry.
                    if (!BluetoothLEDevices.ContainsKey(deviceInfo.Id))
                    {
                        BluetoothLEDevices.Add(deviceInfo.Id, bluetoothLEDevice);
                        // Notification of new discovery of device to UI.
                        if (!string.IsNullOrEmpty(deviceInfo.Name))
                        {
                            BluetoothLEDeviceAdded?.Invoke(this, new BluetoothDeviceEventArgs(new KbBluetoothDevice(deviceInfo.Id, deviceInfo.Name)));
                        }
                    }
                }
                finally
                {
                    BluetoothLEDevicesLock.Release();
                }
            }
            else
            {
                try
                {
                    await BluetoothLEDevicesLock.WaitAsync();
                    unusedDevices.Add(deviceInfo);
                    bluetoothLEDevice.Dispose();
                }
                finally
                {
                    BluetoothLEDevicesLock.Release();
                }
            }
        }

        /// <summary>
        /// These three relay connection and value events through this context, passing the sender
        /// and arguments on unchanged.
        /// </summary>
        internal void OnClientConnected(object sender, BluetoothConnectionEventArgs args)
        {
            ClientConnected?.Invoke(sender, args);
        }
        internal void OnClientDisconnected(object sender, BluetoothDisconnectionEventArgs args)
        {
            ClientDisconnected?.Invoke(sender, args);
        }
        internal void OnCharacteristicValueChanged(object sender, ValueChangedEventArgs args)
        {
            CharacteristicValueChanged?.Invoke(sender, args);
        }

        public async Task<bool> ConnectAsync(string deviceId)
        {
            // An empty id also raises ArgumentNullException, not only null.
            if (string.IsNullOrEmpty(deviceId)) throw new ArgumentNullException(nameof(deviceId));

            GattBluetoothLEDevice find;
            try
            {
                // The semaphore covers only the lookup. Connect is awaited after Release, so a
                // slow connection does not block the watcher handlers.
                await BluetoothLEDevicesLock.WaitAsync();

                if (BluetoothLEDevices.TryGetValue(deviceId, out find) == false)
                {
                    // An id not in the dictionary, including one held only in unusedDevices,
                    // returns false without touching Device.
                    return false;
                }
            }
            finally
            {
                BluetoothLEDevicesLock.Release();
            }

            this.Device = find;
            return await find.Connect();
        }

        public void Disconnect()
        {
            try
            {
                if (Device != null)
                {
                    // The event is raised before Dispose, so handlers still see a live device, and
                    // its id and name are read while it is still valid.
                    OnClientDisconnected(this, new BluetoothDisconnectionEventArgs(new KbBluetoothDevice(Device.Id, Device.Name)));
                    Device.Dispose();
                    Device = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GattClientContext disconnect", ex);
            }
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true. StopEnumeration(false) comes first so
        /// no watcher event arrives mid-cleanup. ClearAllDevices skips the connected device, and
        /// Disconnect then disposes it, so every device is disposed once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    StopEnumeration(false);
                    ClearAllDevices();
                    Disconnect();
                }
                catch (Exception ex)
                {
                    Logger.Error("GattClientContext::Dispose", ex);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void ClearAllDevices()
        {
            try
            {
                // A blocking Wait rather than WaitAsync, since this method is synchronous; it
                // waits until no handler holds the semaphore.
                BluetoothLEDevicesLock.Wait();
                foreach (GattBluetoothLEDevice device in BluetoothLEDevices.Values)
                {
                    // The connected device stays usable; Disconnect disposes it.
                    if (device != Device)
                    {
                        device.Dispose();
                    }
                }

                BluetoothLEDevices.Clear();
                unusedDevices.Clear();

                GC.Collect();
            }
            catch (Exception e)
            {
                Logger.Error("ClearAllDevices", e);
            }
            finally
            {
                // Release runs even when the loop throws, so the semaphore is never left held.
                BluetoothLEDevicesLock.Release();
            }
        }
    }
}
