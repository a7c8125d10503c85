/*
 * Tracks a fleet of devices over MQTT by connecting to a broker, subscribing to per-device status,
 * heartbeat, telemetry and response topics, and keeping a concurrent map from device id to
 * FleetDevice. Each incoming message is routed by its topic's middle segment to a handler that
 * adds or refreshes the entry and raises the matching event, while command responses pass straight
 * through. A background loop drops devices silent for over 30 seconds and reports them offline. A
 * lost connection triggers a delayed reconnect that reruns StartAsync, and disposal cancels the
 * shared token so reconnects and the cleanup loop stop.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using MQTTnet;
using MQTTnet.Protocol;

public class MqttFleetManager : IAsyncDisposable
{
    private readonly IMqttClient _client;
    /// <summary>
    /// Keyed by the device id taken from the topic and written from both the message path and the
    /// cleanup loop.
    /// </summary>
    private readonly ConcurrentDictionary<string, FleetDevice> _devices = new();
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Stays 0 until the first StartAsync and is then set to 1 atomically, so reconnects, which
    /// rerun StartAsync, never start a second cleanup loop.
    /// </summary>
    private int _cleanupStarted;

    private readonly string _brokerHost;
    private readonly int _brokerPort;
    private readonly string _clientId;

    // -------------------------
    // EVENTS
    // -------------------------
    public event EventHandler<FleetDevice>? DeviceOnline;
    public event EventHandler<FleetDevice>? DeviceHeartbeat;
    public event EventHandler<FleetDevice>? DeviceTelemetry;
    public event EventHandler<FleetDevice>? DeviceOffline;

    // generic command responses (deviceId + JSON)
    public event Action<string, string>? CommandResponseReceived;

    // -------------------------
    // CONSTRUCTOR
    // -------------------------
    public MqttFleetManager(
        string host,
        int port = 1883,
        string clientId = "fleet-controller")
    {
        _brokerHost = host;
        _brokerPort = port;
        _clientId = clientId;

        var factory = new MqttClientFactory();
        _client = factory.CreateMqttClient();

        _client.ApplicationMessageReceivedAsync += HandleMessageAsync;

        // Every disconnect, including the one from DisposeAsync, enters ReconnectAsync, which
        // returns early once _cts is cancelled.
        _client.DisconnectedAsync += async e =>
        {
            await ReconnectAsync();
        };
    }

    // -------------------------
    // START
    // -------------------------
    public async Task StartAsync()
    {
        // With a clean session the broker keeps no subscriptions across connections, so the
        // subscriptions below are repeated on every reconnect.
        var options = new MqttClientOptionsBuilder()
            .WithTcpServer(_brokerHost, _brokerPort)
            .WithClientId(_clientId)
            .WithCleanSession()
            .Build();

        await _client.ConnectAsync(options);

        await _client.SubscribeAsync("devices/+/status");
        await _client.SubscribeAsync("devices/+/heartbeat");
        await _client.SubscribeAsync("devices/+/telemetry");
        await _client.SubscribeAsync("devices/+/responses");

        if (Interlocked.CompareExchange(ref _cleanupStarted, 1, 0) == 0)
            _ = Task.Run(() => CleanupLoop(_cts.Token));
    }

    // -------------------------
    // MESSAGE HANDLER
    // -------------------------
    private async Task HandleMessageAsync(
        MqttApplicationMessageReceivedEventArgs msg)
    {
        string topic = msg.ApplicationMessage.Topic;

        // A message with no payload is handled as an empty string.
        string payload = msg.ApplicationMessage?.Payload != null
            ? Encoding.UTF8.GetString(msg.ApplicationMessage.Payload)
            : string.Empty;

        var segments = topic.Split('/');

        // For example, devices/pump-7/telemetry splits into devices, pump-7 and telemetry; extra
        // trailing segments are ignored, and an unknown third segment falls through the switch.
        if (segments.Length < 3 || segments[0] != "devices")
            return;

        string deviceId = segments[1];

        switch (segments[2])
        {
            case "status":
                HandleStatus(deviceId, payload);
                break;

            case "heartbeat":
                HandleHeartbeat(deviceId, payload);
                break;

            case "telemetry":
                HandleTelemetry(deviceId, payload);
                break;

            // Device command responses (JSON):
            case "responses":
                CommandResponseReceived?.Invoke(deviceId, payload);
                break;
        }
    }

    // -------------------------
    // ONLINE / OFFLINE
    // -------------------------
    private void HandleStatus(string deviceId, string payload)
    {
        // Only the exact, case-sensitive strings online and offline act; any other status payload
        // is ignored.
        if (payload == "online")
        {
            // A repeated online keeps the original FirstSeen and refreshes only LastSeen, carrying
            // Metadata and IpAddress over unchanged.
            var device = _devices.AddOrUpdate(
                deviceId,
                id => new FleetDevice(
                    id,
                    DateTime.UtcNow,
                    DateTime.UtcNow,
                    null,
                    null),
                (id, existing) =>
                    existing with { LastSeen = DateTime.UtcNow });

            DeviceOnline?.Invoke(this, device);
        }
        else if (payload == "offline")
        {
            // The event fires only if the device was still tracked, so a duplicate offline, or one
            // after a cleanup timeout, raises nothing.
            if (_devices.TryRemove(deviceId, out var device))
            {
                DeviceOffline?.Invoke(this, device);
            }
        }
    }

    // -------------------------
    // HEARTBEAT
    // -------------------------
    private void HandleHeartbeat(string deviceId, string payload)
    {
        // The payload must be a JSON object; its values arrive as JsonElement.
        var data = JsonSerializer.Deserialize<Dictionary<string, object>>(payload);

        // Heartbeats also register unknown devices, so a device can appear without ever sending
        // online, and each heartbeat replaces Metadata instead of merging it.
        var device = _devices.AddOrUpdate(
            deviceId,
            id => new FleetDevice(
                id,
                DateTime.UtcNow,
                DateTime.UtcNow,
                null,
                data),
            (id, existing) =>
                existing with
                {
                    LastSeen = DateTime.UtcNow,
                    Metadata = data
                });

        DeviceHeartbeat?.Invoke(this, device);
    }

    // -------------------------
    // TELEMETRY
    // -------------------------
    private void HandleTelemetry(string deviceId, string payload)
    {
        var data = JsonSerializer.Deserialize<Dictionary<string, object>>(payload);

        // This is the same update as a heartbeat, so telemetry and heartbeat payloads overwrite
        // each other's Metadata; only the raised event differs.
        var device = _devices.AddOrUpdate(
            deviceId,
            id => new FleetDevice(
                id,
                DateTime.UtcNow,
                DateTime.UtcNow,
                null,
                data),
            (id, existing) =>
                existing with
                {
                    LastSeen = DateTime.UtcNow,
                    Metadata = data
                });

        DeviceTelemetry?.Invoke(this, device);
    }

    // -------------------------
    // COMMAND SENDER (FOR RELAY)
    // -------------------------
    public async Task SendCommandAsync(string deviceId, object command)
    {
        // The command is serialized with default options and published without waiting for a
        // reply; replies arrive through CommandResponseReceived.
        string payload = JsonSerializer.Serialize(command);

        var message = new MqttApplicationMessageBuilder()
            .WithTopic($"devices/{deviceId}/commands")
            .WithPayload(payload)
            .Build();

        await _client.PublishAsync(message);
    }

    // -------------------------
    // FLEET SNAPSHOT
    // -------------------------
    public IReadOnlyList<FleetDevice> GetDevices()
        => _devices.Values.ToList();

    // -------------------------
    // RECONNECT
    // -------------------------
    private async Task ReconnectAsync()
    {
        // The check runs before and after the delay, so a dispose during the wait stops
        // reconnecting.
        if (_cts.IsCancellationRequested)
            return;

        await Task.Delay(2000);

        if (_cts.IsCancellationRequested)
            return;

        try
        {
            await StartAsync();
        }
        catch
        {
            await Task.Delay(3000);
            await ReconnectAsync();
        }
    }

    // -------------------------
    // CLEANUP LOOP
    // -------------------------
    private async Task CleanupLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            var now = DateTime.UtcNow;

            // The loop works on a copy of the entries, so removals inside it don't disturb the
            // iteration.
            foreach (var kv in _devices.ToArray())
            {
                // For example, a device last seen 31 s ago is removed and one seen 30 s ago is
                // not; with a 10 s sweep, a silent device lasts roughly 30 to 40 s before
                // DeviceOffline.
                if ((now - kv.Value.LastSeen) >
                    TimeSpan.FromSeconds(30))
                {
                    // If an offline status message already removed the key, TryRemove fails and no
                    // second event is raised.
                    if (_devices.TryRemove(
                        kv.Key,
                        out var device))
                    {
                        DeviceOffline?.Invoke(this, device);
                    }
                }
            }

            // Cancelling the token ends this delay with an exception, which ends the cleanup task.
            await Task.Delay(
                TimeSpan.FromSeconds(10),
                token);
        }
    }

    // -------------------------
    // DISPOSE
    // -------------------------
    public async ValueTask DisposeAsync()
    {
        // The token is cancelled before disconnecting, so the DisconnectedAsync handler sees it
        // and does not reconnect.
        _cts.Cancel();
        await _client.DisconnectAsync();
    }

    public void Dispose()
    {
        DisposeAsync().AsTask().Wait();
    }
}
