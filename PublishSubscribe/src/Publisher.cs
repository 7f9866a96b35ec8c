using System.Runtime.CompilerServices;

namespace PublishSubscribe
{
    public class Publisher
    {
        public delegate void SubscriptionEventHandler
                                (object sender, NotifyObject o);
        private SubscriptionEventHandler SubscriptionEvent;

        public event SubscriptionEventHandler Subscriptions
        {
            // Synchronized locks this instance, so concurrent sign-ups and sign-offs never lose a
            // handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { SubscriptionEvent += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { SubscriptionEvent -= value; }
        }

        public void Publish(NotifyObject o)
        {
            // The field is null with no listeners, so publishing then does nothing. It is read
            // once, so a listener signing off meanwhile cannot null it between test and call.
            SubscriptionEventHandler handler = SubscriptionEvent;
            if (handler != null)
                handler(this,o);
        }

    }

}
