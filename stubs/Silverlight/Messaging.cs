// Stand-in of the Silverlight runtime (System.Windows.Messaging): local messaging between a plug-in and the others on
// the page. A receiver that listens is found by its name (the host sends to it, Silverlight.HostHooks.SendMessage);
// what a plug-in sends goes to the page, which the host prints ("Message NAME: text").
using System.Collections.Generic;

namespace System.Windows.Messaging
{
    public class MessageReceivedEventArgs : EventArgs
    {
        internal MessageReceivedEventArgs(string message) { Message = message; }
        public string Message { get; private set; }
        public string Response { get; set; }
    }

    public sealed class LocalMessageReceiver
    {
        internal static readonly Dictionary<string, LocalMessageReceiver> Listening = new Dictionary<string, LocalMessageReceiver>();

        public LocalMessageReceiver(string receiverName) { ReceiverName = receiverName; }
        public string ReceiverName { get; private set; }
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public void Listen()
        {
            lock (Listening) Listening[ReceiverName] = this;
        }

        internal void Raise(string message)
        {
            if (MessageReceived != null) MessageReceived(this, new MessageReceivedEventArgs(message));
        }
    }

    public sealed class LocalMessageSender
    {
        public LocalMessageSender(string receiverName) { ReceiverName = receiverName; }
        public string ReceiverName { get; private set; }

        public void SendAsync(string message)
        {
            Silverlight.HostHooks.Print("Message " + ReceiverName + ": " + message);
        }
    }
}
