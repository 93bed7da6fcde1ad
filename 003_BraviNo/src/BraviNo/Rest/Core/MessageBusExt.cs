/*
 * Wraps ReactiveUI's current message bus and records, in one shared list, every message type that
 * listen has been called for. send refuses any type that was never registered that way, throwing
 * instead of delivering.
 */
using System;
using System.Collections.Generic;
using Dependencies;
using ReactiveUI;

namespace BraviNo.Rest.Core
{
    public static class RestBus
    {
        internal static IMessageBus Bus
        {
            get
            {
                return BusHolder.MessageBus;
            }
        }
        internal static List<Type> subscriptions
        {
            get
            {
                return BusHolder.Subscriptions;
            }
        }
        public static IObservable<T> listen<T>()
        {
            // Registration happens on the call itself, before anything subscribes to the returned
            // observable, and types are never removed from the list.
            if (!subscriptions.Contains(typeof(T)))
            {
                subscriptions.Add(typeof(T));
            }
            return Bus.Listen<T>();
        }
        public static void send<T>(T msg)
        {
            // The check uses the generic argument T exactly, so listen<Base> does not permit
            // send<Derived>.
            if (!subscriptions.Contains(typeof(T)))
            {
                var s = "There are no subscribers to the message type: " + typeof(T).FullName;
                throw new Exception(s);
            }
            Bus.SendMessage<T>(msg);
        }
    }
}

namespace Dependencies
{
    internal static class BusHolder
    {
        internal static readonly IMessageBus MessageBus;
        internal static readonly List<Type> Subscriptions;

        static BusHolder()
        {
            MessageBus = ReactiveUI.MessageBus.Current;
            Subscriptions = new List<Type>();
        }
    }
}
