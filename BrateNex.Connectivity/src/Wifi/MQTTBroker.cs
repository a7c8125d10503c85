/*
 * Runs an embedded MQTT broker on the default endpoint at port 1883 and decides which clients may
 * connect. StartAsync builds and starts the server and wires four event handlers. StopAsync stops
 * it. The shared _started flag guards both, so repeated calls do nothing. The connect, disconnect
 * and publish handlers return a completed task at once.
 */
using MQTTnet;
using MQTTnet.Server;

namespace BrateNex.Connectivity.Wifi
{
    public class MQTTBroker
    {
        private MqttServer mqttServer;
        /// <summary>
        /// Set only after the server has started and cleared on stop, so StartAsync never creates a
        /// second running server.
        /// </summary>
        private bool _started = false;

        public async Task StartAsync()
        {
            if (_started) return;

            try
            {
                var optionsBuilder = new MqttServerOptionsBuilder()
                                    .WithDefaultEndpoint()
                                    .WithDefaultEndpointPort(1883);

                MqttServerFactory serverFactory = new MqttServerFactory();
                mqttServer = serverFactory.CreateMqttServer(optionsBuilder.Build());

                // Event Registrations
                mqttServer.ClientConnectedAsync += OnClientConnected;
                mqttServer.ClientDisconnectedAsync += OnClientDisconnected;
                mqttServer.InterceptingPublishAsync += OnMessageReceived;
                mqttServer.ValidatingConnectionAsync += OnValidatingConnection;

                await mqttServer.StartAsync();
                // Because this line runs after StartAsync returns, a throw in any earlier step
                // leaves the flag false, and a later call builds a fresh server.
                _started = true;
            }
            catch (Exception ex)
            {
            }
        }

        // Method to stop the MQTT broker
        public async Task StopAsync()
        {
            // The null check covers a stop before any start. The flag covers a stop already done,
            // or a start that threw after mqttServer was assigned.
            if (mqttServer != null && _started)
            {
                await mqttServer.StopAsync();
                _started = false;
            }
        }

        // Client connected event handler
        private static Task OnClientConnected(ClientConnectedEventArgs e)
        {
            return Task.CompletedTask;
        }

        // Client disconnected event handler
        private static Task OnClientDisconnected(ClientDisconnectedEventArgs e)
        {
            return Task.CompletedTask;
        }

        // Message received handler
        private static Task OnMessageReceived(InterceptingPublishEventArgs e)
        {
            var message = e.ApplicationMessage.ConvertPayloadToString();
            return Task.CompletedTask;
        }

        // Validate incoming connection, setting authentication if needed
        private static Task OnValidatingConnection(ValidatingConnectionEventArgs e)
        {
            const string VALID_USERNAME = "broker_user";
            const string VALID_PASSWORD = "<BROKER_PASSWORD>";

            // There are three outcomes. An exact username and password match succeeds. A null or
            // empty username succeeds whatever the password. Any other username is refused; for
            // example, broker_user with a wrong password gets BadUserNameOrPassword.
            if (e.UserName == VALID_USERNAME && e.Password == VALID_PASSWORD)
            {
                e.ReasonCode = MQTTnet.Protocol.MqttConnectReasonCode.Success;
            }
            else if (string.IsNullOrEmpty(e.UserName))
            {
                e.ReasonCode = MQTTnet.Protocol.MqttConnectReasonCode.Success;
            }
            else
            {
                e.ReasonCode = MQTTnet.Protocol.MqttConnectReasonCode.BadUserNameOrPassword;
            }
            return Task.CompletedTask;
        }
    }
}
