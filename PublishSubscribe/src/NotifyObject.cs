/*
 * Wraps any object, set once at construction and then read-only, as the payload that Publisher
 * hands to its subscribers.
 */
using System;

namespace PublishSubscribe
{
    public class NotifyObject
    {
        private object obj;

        public NotifyObject(object obj)
        {
            // Null is accepted as is, and Object then returns null.
            this.obj=obj;
        }

        public object Object
        {
            get
            {
                return obj;
            }
        }
    }
}
