// Stand-in for the outside UI/MVVM library "Jaldenex" (also written "Mikolaitis"):
// a static message hub; recipients register a handler per message type and Send calls them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaldenex
{
    public static class Messenger
    {
        class Registration
        {
            public object Recipient;
            public Type MessageType;
            public Delegate Handler;
        }

        static readonly object sync = new object();
        static readonly List<Registration> registrations = new List<Registration>();

        /// <summary>Registers a handler for messages of type T. The last argument is accepted and not used by this stand-in.</summary>
        public static void Register<T>(object recipient, Action<T> action, bool keepTargetAlive)
        {
            lock (sync)
                registrations.Add(new Registration { Recipient = recipient, MessageType = typeof(T), Handler = action });
        }

        /// <summary>Removes every handler the recipient registered for messages of type T.</summary>
        public static void Unregister<T>(object recipient)
        {
            lock (sync)
                registrations.RemoveAll(r => ReferenceEquals(r.Recipient, recipient) && r.MessageType == typeof(T));
        }

        /// <summary>Calls every handler registered for messages of type T.</summary>
        public static void Send<T>(T message)
        {
            Registration[] targets;
            lock (sync)
                targets = registrations.Where(r => r.MessageType == typeof(T)).ToArray();
            foreach (var target in targets)
                ((Action<T>)target.Handler)(message);
        }
    }
}
