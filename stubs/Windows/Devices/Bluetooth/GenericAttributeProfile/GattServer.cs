// Stand-in for the Windows Runtime GATT server (Windows.Devices.Bluetooth.GenericAttributeProfile),
// part of a device that is not rebuilt. Advertised services are reached by the remote centrals of
// the in-memory air (BluetoothAir.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Radios;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    /// <summary>
    /// Only five flags exist here; the Windows Runtime enum also has None, Broadcast,
    /// AuthenticatedSignedWrites, ExtendedProperties, ReliableWrites and WritableAuxiliaries.
    /// </summary>
    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16,
        Indicate = 32
    }

    /// <summary>
    /// Windows also defines ProtocolError (2) and AccessDenied (3), which this stub never reports.
    /// </summary>
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1
    }

    public enum GattSessionStatus
    {
        Closed = 0,
        Active = 1
    }

    public enum GattWriteOption
    {
        WriteWithResponse = 0,
        WriteWithoutResponse = 1
    }

    /// <summary>
    /// Windows also has Canceled (2), which this stub lacks.
    /// </summary>
    public enum GattRequestState
    {
        Pending = 0,
        Completed = 1
    }

    public sealed class GattServiceProviderResult
    {
        internal GattServiceProviderResult(BluetoothError error, GattServiceProvider serviceProvider)
        {
            Error = error;
            ServiceProvider = serviceProvider;
        }

        public BluetoothError Error { get; }

        public GattServiceProvider ServiceProvider { get; }
    }

    public sealed class GattServiceProviderAdvertisingParameters
    {
        public bool IsConnectable { get; set; }

        public bool IsDiscoverable { get; set; }
    }

    public sealed class GattServiceProvider
    {
        private GattServiceProvider()
        {
        }

        public GattLocalService Service { get; } = new GattLocalService();

        /// <summary>Refused while the radio is off.</summary>
        public static IAsyncOperation<GattServiceProviderResult> CreateAsync(Guid serviceUuid)
        {
            var result = new Radio().State == RadioState.On
                ? new GattServiceProviderResult(BluetoothError.Success, new GattServiceProvider())
                : new GattServiceProviderResult(BluetoothError.RadioNotAvailable, null);
            return new AsyncOperation<GattServiceProviderResult>(result);
        }

        /// <summary>Only a connectable advertisement lets centrals reach the service.</summary>
        public void StartAdvertising(GattServiceProviderAdvertisingParameters parameters)
        {
            // IsDiscoverable is ignored here, and only IsConnectable decides whether the air's
            // centrals can reach the service; Windows applies both flags.
            if (parameters.IsConnectable)
                BluetoothAir.Advertise(this);
        }

        public void StopAdvertising()
        {
            BluetoothAir.StopAdvertising(this);
        }
    }

    public sealed class GattLocalService
    {
        internal List<GattLocalCharacteristic> Characteristics { get; } = new List<GattLocalCharacteristic>();

        public IAsyncOperation<GattLocalCharacteristicResult> CreateCharacteristicAsync(Guid characteristicUuid, GattLocalCharacteristicParameters parameters)
        {
            var characteristic = new GattLocalCharacteristic(characteristicUuid, parameters.CharacteristicProperties);
            Characteristics.Add(characteristic);
            return new AsyncOperation<GattLocalCharacteristicResult>(new GattLocalCharacteristicResult(characteristic));
        }
    }

    public sealed class GattLocalCharacteristicParameters
    {
        public GattCharacteristicProperties CharacteristicProperties { get; set; }
    }

    public sealed class GattLocalCharacteristicResult
    {
        internal GattLocalCharacteristicResult(GattLocalCharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        /// <summary>
        /// Always Success here, so creating a characteristic never fails, unlike Windows, which can
        /// return an error.
        /// </summary>
        public BluetoothError Error => BluetoothError.Success;

        public GattLocalCharacteristic Characteristic { get; }
    }

    public sealed class GattLocalCharacteristic
    {
        private readonly List<GattSubscribedClient> clients = new List<GattSubscribedClient>();

        internal GattLocalCharacteristic(Guid uuid, GattCharacteristicProperties properties)
        {
            Uuid = uuid;
            CharacteristicProperties = properties;
        }

        public Guid Uuid { get; }

        public GattCharacteristicProperties CharacteristicProperties { get; }

        public IReadOnlyList<GattSubscribedClient> SubscribedClients
        {
            get { lock (clients) return clients.ToArray(); }
        }

        public event TypedEventHandler<GattLocalCharacteristic, GattReadRequestedEventArgs> ReadRequested;

        public event TypedEventHandler<GattLocalCharacteristic, GattWriteRequestedEventArgs> WriteRequested;

        public event TypedEventHandler<GattLocalCharacteristic, object> SubscribedClientsChanged;

        public IAsyncOperation<IReadOnlyList<GattClientNotificationResult>> NotifyValueAsync(IBuffer value)
        {
            IReadOnlyList<GattClientNotificationResult> results = SubscribedClients.Select(c => Notify(value, c)).ToList();
            return new AsyncOperation<IReadOnlyList<GattClientNotificationResult>>(results);
        }

        public IAsyncOperation<GattClientNotificationResult> NotifyValueAsync(IBuffer value, GattSubscribedClient subscribedClient)
        {
            return new AsyncOperation<GattClientNotificationResult>(Notify(value, subscribedClient));
        }

        private GattClientNotificationResult Notify(IBuffer value, GattSubscribedClient client)
        {
            var central = BluetoothAir.Central(client.Session.DeviceId.Id);
            // The cast means only ByteBuffer values work here, and the same holds for
            // RespondWithValue; Windows accepts any IBuffer, while another implementation throws
            // InvalidCastException in this stub.
            central?.Receive(Uuid, ((ByteBuffer)value).Bytes);
            return new GattClientNotificationResult(client, central == null ? GattCommunicationStatus.Unreachable : GattCommunicationStatus.Success);
        }

        internal void Subscribe(GattSession session, bool subscribe)
        {
            lock (clients)
            {
                clients.RemoveAll(c => c.Session == session);
                if (subscribe)
                    clients.Add(new GattSubscribedClient(session));
            }
            SubscribedClientsChanged?.Invoke(this, null);
        }

        /// <summary>Completes when the server completes the request's deferral.</summary>
        internal Task Write(GattSession session, byte[] value, GattWriteOption option)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            WriteRequested?.Invoke(this, new GattWriteRequestedEventArgs(session, new GattWriteRequest(new ByteBuffer(value), option), () => done.TrySetResult(true)));
            return done.Task;
        }

        /// <summary>Completes with the value that the server responds with.</summary>
        internal Task<byte[]> Read(GattSession session)
        {
            var request = new GattReadRequest();
            ReadRequested?.Invoke(this, new GattReadRequestedEventArgs(session, request));
            return request.Response.Task;
        }
    }

    public sealed class GattSubscribedClient
    {
        internal GattSubscribedClient(GattSession session)
        {
            Session = session;
        }

        public GattSession Session { get; }
    }

    public sealed class GattClientNotificationResult
    {
        internal GattClientNotificationResult(GattSubscribedClient subscribedClient, GattCommunicationStatus status)
        {
            SubscribedClient = subscribedClient;
            Status = status;
        }

        public GattSubscribedClient SubscribedClient { get; }

        public GattCommunicationStatus Status { get; }
    }

    /// <summary>One session per remote central; disposing it lets go of its handlers.</summary>
    public sealed class GattSession : IDisposable
    {
        internal GattSession(string deviceId)
        {
            DeviceId = new BluetoothDeviceId(deviceId);
        }

        public BluetoothDeviceId DeviceId { get; }

        public GattSessionStatus SessionStatus { get; private set; }

        public event TypedEventHandler<GattSession, GattSessionStatusChangedEventArgs> SessionStatusChanged;

        internal void SetStatus(GattSessionStatus status)
        {
            SessionStatus = status;
            SessionStatusChanged?.Invoke(this, new GattSessionStatusChangedEventArgs(status));
        }

        public void Dispose()
        {
            SessionStatusChanged = null;
        }
    }

    public sealed class GattSessionStatusChangedEventArgs
    {
        internal GattSessionStatusChangedEventArgs(GattSessionStatus status)
        {
            Status = status;
        }

        public GattSessionStatus Status { get; }
    }

    public sealed class GattReadRequest
    {
        internal readonly TaskCompletionSource<byte[]> Response = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Fixed at 512 and 0 here; Windows reports the length and offset of each actual read.
        /// </summary>
        public uint Length => 512;

        public uint Offset => 0;

        public GattRequestState State => Response.Task.IsCompleted ? GattRequestState.Completed : GattRequestState.Pending;

        public void RespondWithValue(IBuffer value)
        {
            Response.TrySetResult(value == null ? new byte[0] : ((ByteBuffer)value).Bytes);
        }
    }

    public sealed class GattReadRequestedEventArgs
    {
        private readonly GattReadRequest request;

        internal GattReadRequestedEventArgs(GattSession session, GattReadRequest request)
        {
            Session = session;
            this.request = request;
        }

        public GattSession Session { get; }

        public Deferral GetDeferral()
        {
            // Completing this deferral has no effect here, unlike Windows, where it signals that
            // the handler is done; only RespondWithValue ends the stub's read.
            return new Deferral(() => { });
        }

        public IAsyncOperation<GattReadRequest> GetRequestAsync()
        {
            return new AsyncOperation<GattReadRequest>(request);
        }
    }

    public sealed class GattWriteRequest
    {
        internal GattWriteRequest(IBuffer value, GattWriteOption option)
        {
            Value = value;
            Option = option;
        }

        public IBuffer Value { get; }

        public GattWriteOption Option { get; }

        /// <summary>The stand-in central takes the write when the deferral completes.</summary>
        public void Respond()
        {
        }
    }

    public sealed class GattWriteRequestedEventArgs
    {
        private readonly GattWriteRequest request;
        private readonly Action completed;

        internal GattWriteRequestedEventArgs(GattSession session, GattWriteRequest request, Action completed)
        {
            Session = session;
            this.request = request;
            this.completed = completed;
        }

        public GattSession Session { get; }

        public Deferral GetDeferral()
        {
            return new Deferral(completed);
        }

        public IAsyncOperation<GattWriteRequest> GetRequestAsync()
        {
            return new AsyncOperation<GattWriteRequest>(request);
        }
    }
}
