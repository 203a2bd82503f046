// Stand-in for the platform's asynchronous invocation queue: a sent message is kept in the
// store's queue (contract, services, message type, body); a send inside a transaction scope that
// does not complete is taken back. Its receivers belong to the platform.
using System;
using System.Linq;
using System.Runtime.Serialization;
using Xiap.StandIn;

namespace Xiap.Framework.Common
{
    public class InvocationArg
    {
        public InvocationArg()
        {
        }

        public InvocationArg(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class AsynchronousInvocationMessage
    {
        public AsynchronousInvocationMessage()
        {
        }

        public AsynchronousInvocationMessage(string receiver, InvocationArg[] args)
        {
            Receiver = receiver;
            Args = args;
        }

        public string Receiver { get; set; }

        public InvocationArg[] Args { get; set; }
    }

    public interface IMessageWriter : IDisposable
    {
        void Open(string contract, string sendService, string receiveService);
        void Send(string messageType, string body);
    }

    public static class MessageQueueSettings
    {
        public const string Contract = "//Xiap/AsynchronousInvocation/Contract";
        public const string SendService = "//Xiap/AsynchronousInvocation/SendService";
        public const string ReceiveService = "//Xiap/AsynchronousInvocation/ReceiveService";
        public const string MessageType = "//Xiap/AsynchronousInvocation/Message";
    }

    [DataContract(Namespace = "")]
    public class QueuedMessage
    {
        [DataMember] public long QueuedMessageID { get; set; }
        [DataMember] public string Contract { get; set; }
        [DataMember] public string SendService { get; set; }
        [DataMember] public string ReceiveService { get; set; }
        [DataMember] public string MessageType { get; set; }
        [DataMember] public string Body { get; set; }
    }

    [StandInFor(typeof(IMessageWriter))]
    public class MessageWriter : IMessageWriter
    {
        private string contract, sendService, receiveService;

        public void Open(string contract, string sendService, string receiveService)
        {
            this.contract = contract;
            this.sendService = sendService;
            this.receiveService = receiveService;
        }

        public void Send(string messageType, string body)
        {
            if (contract == null)
            {
                throw new InvalidOperationException("The message writer is not open");
            }

            var store = Store.Current;
            var message = new QueuedMessage
            {
                QueuedMessageID = store.NextId(),
                Contract = contract,
                SendService = sendService,
                ReceiveService = receiveService,
                MessageType = messageType,
                Body = body
            };
            lock (store)
            {
                store.QueuedMessages.Add(message);
            }

            StoreTransaction.OnRollback(() => store.QueuedMessages.Remove(message));
            Store.Commit();
        }

        public void Dispose()
        {
            contract = null;
        }
    }
}
