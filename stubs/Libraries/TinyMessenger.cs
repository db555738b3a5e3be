// Stand-in for the TinyMessenger library (not served by the package registry): a hub that hands
// each published message to every subscriber of its type, on the publisher's thread.
using System;
using System.Collections.Generic;

namespace TinyMessenger
{
    /// <summary>
    /// Base of every message; carries the object that sent it.
    /// </summary>
    public abstract class TinyMessageBase
    {
        public object Sender { get; }

        protected TinyMessageBase(object sender)
        {
            Sender = sender;
        }
    }

    public class TinyMessengerHub
    {
        private readonly Dictionary<Type, List<Delegate>> _subscriptions = new Dictionary<Type, List<Delegate>>();

        public void Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : TinyMessageBase
        {
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var actions))
                {
                    _subscriptions[typeof(TMessage)] = actions = new List<Delegate>();
                }
                actions.Add(deliveryAction);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : TinyMessageBase
        {
            Delegate[] actions;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var subscribed))
                {
                    return;
                }
                actions = subscribed.ToArray();
            }
            foreach (Action<TMessage> action in actions)
            {
                action(message);
            }
        }
    }
}
