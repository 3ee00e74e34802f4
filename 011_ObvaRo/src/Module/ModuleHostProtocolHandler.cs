/*
 * Sits between module boards and a message router. Outgoing messages are prefixed with the module
 * position id and sent as SEND_MODULE_MSG; native commands also carry a 0xFF 0xFF marker and a
 * command byte. The constructor subscribes to the router's incoming module messages. Each message
 * is parsed into a ModuleResponse and passed to the one handler registered for its module id. When
 * a handler is replaced, the previous entry goes into a single saved slot, and
 * AddIncomingMessageHandler re-registers it.
 */
namespace ObvaRo.Module
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using ObvaRo.MiroMex.FlashLib;
    using ObvaRo4.StreamIO;

    using static ObvaRo4.StreamIO.ObvaRo4StreamIOImpl;

    public class ModuleHostProtocolHandler
    {
        private readonly IMessageRouter legacyMessageRouter;
        private readonly Dictionary<int, Action<ModuleResponse>> moduleMessageHandlers = new Dictionary<int, Action<ModuleResponse>>();
        /// <summary>
        /// Holds only the most recently replaced entry; with nothing replaced yet it is the default
        /// pair, key 0 with a null handler.
        /// </summary>
        private KeyValuePair<int, Action<ModuleResponse>> incomingMessageHandler;

        public ModuleHostProtocolHandler(IMessageRouter legacyMessageRouter)
        {
            this.legacyMessageRouter = legacyMessageRouter;
            legacyMessageRouter.IncomingModuleMessageEvent += IncomingModuleMessageEventHandler;
        }

        public void AddModuleMessageHandler(int moduleId, Action<ModuleResponse> handler)
        {
            if (moduleMessageHandlers.ContainsKey(moduleId))
            {
                // Saves the entry being replaced before removing, so AddIncomingMessageHandler
                // can put a handler back later.
                incomingMessageHandler = new KeyValuePair<int, Action<ModuleResponse>>(moduleId, moduleMessageHandlers[moduleId]);
                moduleMessageHandlers.Remove(moduleId);
            }

            moduleMessageHandlers.Add(moduleId, handler);
        }

        /// <summary>
        /// Re-registering replaces the current handler, which then becomes the saved entry, so two
        /// calls in a row swap the two handlers back and forth.
        /// </summary>
        public void AddIncomingMessageHandler()
        {
            AddModuleMessageHandler(incomingMessageHandler.Key, incomingMessageHandler.Value);
        }

        public void SendModuleMessage(int modulePositionId, byte[] message)
        {
            // An empty payload is not sent, whereas SendNativeModuleMessage still sends its
            // four-byte header with no data.
            if (message == null || message.Length == 0)
            {
                return;
            }

            // For example, position 3 and message {0x10, 0x20} give {0x03, 0x10, 0x20}; the byte
            // cast keeps only the low 8 bits of the position.
            var fullMessage = new byte[message.Length + 1];
            fullMessage[0] = (byte)modulePositionId;
            Array.Copy(message, 0, fullMessage, 1, message.Length);

            legacyMessageRouter.SendMessage(MsgType.SEND_MODULE_MSG, fullMessage, false, true);
        }

        public void SendNativeModuleMessage(int modulePositionId, NativeMessageType command, byte[] data)
        {
            if (data == null)
            {
                data = new byte[0];
            }

            // For example, position 2 and data {0xAA} give {0x02, 0xFF, 0xFF, command, 0xAA}.
            var fullMessage = new byte[data.Length + 4];
            fullMessage[0] = (byte)modulePositionId;
            fullMessage[1] = 0xFF;
            fullMessage[2] = 0xFF;
            fullMessage[3] = (byte)command;
            Array.Copy(data, 0, fullMessage, 4, data.Length);

            legacyMessageRouter.SendMessage(MsgType.SEND_MODULE_MSG, fullMessage, false, true);
        }

        protected void IncomingModuleMessageEventHandler(object sender, ModuleMessageEventArgs e)
        {
            // A type other than RED_BUS_IN is only traced; parsing and dispatch still go ahead.
            if (e.MessageType != (byte)MsgType.RED_BUS_IN)
            {
                Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceError, $"Unable to handle message type '{e.MessageType}' from module (ModuleHostProtocolHandler)", "MODULE");
            }

            // Parse failures and exceptions thrown by handlers are caught and traced here, so they
            // never reach the router that raised the event.
            try
            {
                var response = ModuleResponse.CreateResponse(e.Data);

                // A response whose module id has no handler is dropped without a trace.
                if (moduleMessageHandlers.ContainsKey(response.ModuleId))
                {
                    moduleMessageHandlers[response.ModuleId].Invoke(response);
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceError, "Error parsing returned module data: " + ex.Message, "MODULE");
            }
        }
    }
}
