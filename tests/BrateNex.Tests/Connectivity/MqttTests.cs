/*
 * Runs an in-process MQTT broker, a fleet manager and a raw MQTT client standing in for a device
 * called unit-7, then checks the device's full life cycle over devices/{id}/ topics. Status and
 * telemetry that the device publishes raise fleet events, and a command the fleet sends reaches
 * the device's commands topic. Each event is caught once in a TaskCompletionSource and awaited
 * with a five-second limit.
 */
using System.Text.Json;
using BrateNex.Connectivity;
using BrateNex.Connectivity.Wifi;
using MQTTnet;

namespace BrateNex.Tests.Connectivity;

public class MqttTests
{
    [Fact]
    public async Task FleetManagerTracksDevicesAndSendsCommandsThroughBroker()
    {
        var broker = new MQTTBroker();
        // The broker must be listening before the fleet manager or the device connects. The
        // finally block stops it even when an assertion fails.
        await broker.StartAsync();
        try
        {
            await using var fleet = new MqttFleetManager("127.0.0.1");
            await fleet.StartAsync();

            using var device = new MqttClientFactory().CreateMqttClient();
            var command = new TaskCompletionSource<string>();
            device.ApplicationMessageReceivedAsync += e =>
            {
                // TrySetResult stops any later message from throwing once the first one is
                // captured.
                command.TrySetResult(e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            await device.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).WithClientId("unit-7").Build());
            // The device subscribes before any command is sent, so the command isn't missed.
            await device.SubscribeAsync("devices/unit-7/commands");

            var online = new TaskCompletionSource<FleetDevice>();
            var telemetry = new TaskCompletionSource<FleetDevice>();
            var offline = new TaskCompletionSource<FleetDevice>();
            // Handlers are attached before the first publish, so no event is missed.
            fleet.DeviceOnline += (_, d) => online.TrySetResult(d);
            fleet.DeviceTelemetry += (_, d) => telemetry.TrySetResult(d);
            fleet.DeviceOffline += (_, d) => offline.TrySetResult(d);

            await device.PublishStringAsync("devices/unit-7/status", "online");
            Assert.Equal("unit-7", (await online.Task.WaitAsync(TimeSpan.FromSeconds(5))).DeviceId);
            await device.PublishStringAsync("devices/unit-7/telemetry", "{\"ppm\":4.5}");
            var reading = await telemetry.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // Telemetry JSON fields land in Metadata as JsonElement values.
            Assert.Equal(4.5, ((JsonElement)reading.Metadata["ppm"]).GetDouble());
            Assert.Single(fleet.GetDevices());

            await fleet.SendCommandAsync("unit-7", new { Action = "zero" });
            // The command object is serialised to JSON with its property name as declared.
            Assert.Equal("{\"Action\":\"zero\"}", await command.Task.WaitAsync(TimeSpan.FromSeconds(5)));

            await device.PublishStringAsync("devices/unit-7/status", "offline");
            await offline.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // An offline status removes the device from the list.
            Assert.Empty(fleet.GetDevices());
        }
        finally
        {
            await broker.StopAsync();
        }
    }
}
