/*
 * EngineEvents plays the engine's part for the pen manager events. It hands itself out as the
 * connection point for any interface asked for, records that Guid, gives out cookies from 1 upward
 * and keeps each advised sink under its cookie. The tests build the event provider named by the
 * events interface's ComEventInterface attribute over it. They then check that each handler added
 * advises its own sink, that removing a handler unadvises it, and that Dispose unadvises the rest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JalvoLio;
using Xunit;

/// <summary>The engine's side: a connection point container with the pen manager's connection point.</summary>
class EngineEvents : UCOMIConnectionPointContainer, UCOMIConnectionPoint
{
	public readonly Dictionary<int, _IPenManagerEvents> Sinks = new Dictionary<int, _IPenManagerEvents>();
	public Guid Asked;
	int nextCookie = 1;

	public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP) { Asked = riid; ppCP = this; }
	public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
	public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = nextCookie++; Sinks.Add(pdwCookie, (_IPenManagerEvents)pUnkSink); }
	/// <summary>
	/// Fails the test when the cookie is unknown, so each unadvise must match a live advise.
	/// </summary>
	public void Unadvise(int dwCookie) { Assert.True(Sinks.Remove(dwCookie)); }
	public void GetConnectionInterface(out Guid pIID) { pIID = typeof(_IPenManagerEvents).GUID; }
	public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC) { ppCPC = this; }
	public void EnumConnections(out UCOMIEnumConnections ppEnum) { throw new NotImplementedException(); }

	public void Raise()
	{
		// Goes over a copy so the dictionary may change during the calls; every sink gets all five
		// calls.
		foreach (_IPenManagerEvents sink in new List<_IPenManagerEvents>(Sinks.Values))
		{
			sink.PenDocked("pen-1");
			sink.PenUndocked("pen-2");
			sink.PenUnlocked("pen-3");
			sink.UnsupportedPenDocked("pen-4", "old firmware");
			sink.LocalCopyProgress("pen-5", 3, 10);
		}
	}
}

public class JalvoLioTests
{
	static _IPenManagerEvents_Event Provider(EngineEvents engine)
	{
		// as the runtime does: the provider named by the events interface, over the container
		ComEventInterfaceAttribute attr = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(
			typeof(_IPenManagerEvents_Event), typeof(ComEventInterfaceAttribute));
		return (_IPenManagerEvents_Event)Activator.CreateInstance(attr.EventProvider, engine);
	}

	[Fact]
	public void EachEventReachesItsHandlerThroughItsOwnSink()
	{
		EngineEvents engine = new EngineEvents();
		_IPenManagerEvents_Event events = Provider(engine);
		List<string> got = new List<string>();
		events.PenDocked += a => got.Add("docked " + a);
		events.PenUndocked += a => got.Add("undocked " + a);
		events.PenUnlocked += a => got.Add("unlocked " + a);
		events.UnsupportedPenDocked += (a, b) => got.Add("unsupported " + a + " " + b);
		events.LocalCopyProgress += (a, b, c) => got.Add("progress " + a + " " + b + "/" + c);

		Assert.Equal(new Guid("A4888735-46DE-4B7A-A933-7C275673B232"), engine.Asked);
		// Five events give five sinks, and every sink gets every call, yet each line appears only
		// once, so a sink forwards only its own event.
		Assert.Equal(5, engine.Sinks.Count);
		engine.Raise();
		Assert.Equal(new[] { "docked pen-1", "undocked pen-2", "unlocked pen-3", "unsupported pen-4 old firmware", "progress pen-5 3/10" }, got);
	}

	[Fact]
	public void RemovingAHandlerUnadvisesItsSinkAndDisposeUnadvisesTheRest()
	{
		EngineEvents engine = new EngineEvents();
		_IPenManagerEvents_Event events = Provider(engine);
		List<string> got = new List<string>();
		_IPenManagerEvents_PenDockedEventHandler docked = a => got.Add("docked");
		events.PenDocked += docked;
		events.PenDocked += docked;
		events.PenUndocked += a => got.Add("undocked");

		events.PenDocked -= docked;              // undoes one add
		events.PenDocked -= a => got.Add("x");   // no such handler: nothing changes
		// Three adds made three sinks; one removal of docked leaves two, and removing an unknown
		// delegate touches none.
		Assert.Equal(2, engine.Sinks.Count);
		engine.Raise();
		Assert.Equal(new[] { "docked", "undocked" }, got);

		((IDisposable)events).Dispose();
		Assert.Empty(engine.Sinks);
	}
}
