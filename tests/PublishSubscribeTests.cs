/*
 * Verifies that a Publisher delivers each published NotifyObject to its current subscribers in the
 * order they subscribed, and stops delivering to a handler once it is removed.
 */
using System.Collections.Generic;
using PublishSubscribe;
using Xunit;

public class PublisherTests
{
	[Fact]
	public void SubscribersGetTheObjectUntilTheyAreRemoved()
	{
		Publisher pub = new Publisher();
		// Publishing with no subscribers must not throw.
		pub.Publish(new NotifyObject("nobody listens"));

		List<object> got = new List<object>();
		Publisher.SubscriptionEventHandler first = (s, o) => got.Add(o.Object);
		Publisher.SubscriptionEventHandler second = (s, o) => got.Add("2:" + o.Object);
		pub.Subscriptions += first;
		pub.Subscriptions += second;
		pub.Publish(new NotifyObject("a"));
		pub.Subscriptions -= first;
		pub.Publish(new NotifyObject("b"));

		// "b" reaches only the second handler, since the first was removed.
		Assert.Equal(new object[] { "a", "2:a", "2:b" }, got);
	}
}
