/*
 * Declares the pen manager's dispatch event interface, a delegate per event method with the same
 * parameters, and the managed event interface the runtime serves through
 * _IPenManagerEvents_EventProvider. The provider forwards each event's add and remove to its own
 * add_ and remove_ method for that event. It keeps the connection point in m_ConnectionPoint and
 * the advised sinks in m_aEventSinkHelpers, each with its advise cookie, and the finalizer uses
 * these to tear down.
 */
using System;
using System.Runtime.InteropServices;

namespace JalvoLio
{
    /// <summary>
    /// The engine's outgoing event interface; its IID is the one whose connection point
    /// _IPenManagerEvents_EventProvider.Init looks up.
    /// </summary>
    [Guid("A4888735-46DE-4B7A-A933-7C275673B232")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IPenManagerEvents
    {
        void UnsupportedPenDocked(string a, string b);
        void LocalCopyProgress(string a, int b, int c);
        void PenUnlocked(string a);
        void PenUndocked(string a);
        void PenDocked(string a);
    }

    /// <summary>
    /// Each delegate takes the same parameters as the interface method of the same name, so a
    /// handler receives exactly the arguments the engine passes.
    /// </summary>
    public delegate void _IPenManagerEvents_UnsupportedPenDockedEventHandler(string a, string b);
    public delegate void _IPenManagerEvents_LocalCopyProgressEventHandler(string a, int b, int c);
    public delegate void _IPenManagerEvents_PenUnlockedEventHandler(string a);
    public delegate void _IPenManagerEvents_PenUndockedEventHandler(string a);
    public delegate void _IPenManagerEvents_PenDockedEventHandler(string a);

    /// <summary>
    /// The pen manager's events. The runtime creates the provider over the engine's connection
    /// point container when a caller subscribes.
    /// </summary>
    [ComEventInterface(typeof(_IPenManagerEvents), typeof(_IPenManagerEvents_EventProvider))]
    public interface _IPenManagerEvents_Event
    {
        event _IPenManagerEvents_UnsupportedPenDockedEventHandler UnsupportedPenDocked;
        event _IPenManagerEvents_LocalCopyProgressEventHandler LocalCopyProgress;
        event _IPenManagerEvents_PenUnlockedEventHandler PenUnlocked;
        event _IPenManagerEvents_PenUndockedEventHandler PenUndocked;
        event _IPenManagerEvents_PenDockedEventHandler PenDocked;
    }

    internal sealed partial class _IPenManagerEvents_EventProvider
    {
        /// <summary>
        /// Implemented explicitly, so the events are reached only through _IPenManagerEvents_Event;
        /// subscribing and unsubscribing both go to the provider's per-event methods.
        /// </summary>
        event _IPenManagerEvents_UnsupportedPenDockedEventHandler _IPenManagerEvents_Event.UnsupportedPenDocked
        {
            add { add_UnsupportedPenDocked(value); }
            remove { remove_UnsupportedPenDocked(value); }
        }

        event _IPenManagerEvents_LocalCopyProgressEventHandler _IPenManagerEvents_Event.LocalCopyProgress
        {
            add { add_LocalCopyProgress(value); }
            remove { remove_LocalCopyProgress(value); }
        }

        event _IPenManagerEvents_PenUnlockedEventHandler _IPenManagerEvents_Event.PenUnlocked
        {
            add { add_PenUnlocked(value); }
            remove { remove_PenUnlocked(value); }
        }

        event _IPenManagerEvents_PenUndockedEventHandler _IPenManagerEvents_Event.PenUndocked
        {
            add { add_PenUndocked(value); }
            remove { remove_PenUndocked(value); }
        }

        event _IPenManagerEvents_PenDockedEventHandler _IPenManagerEvents_Event.PenDocked
        {
            add { add_PenDocked(value); }
            remove { remove_PenDocked(value); }
        }

        /// <summary>
        /// Unadvises every sink still advised and releases the connection point.
        /// </summary>
        ~_IPenManagerEvents_EventProvider()
        {
            // Locking the provider keeps this teardown from running at the same time as any other
            // code that locks it.
            System.Threading.Monitor.Enter(this);
            try
            {
                // With no connection point held there is nothing to unadvise or release.
                if (this.m_ConnectionPoint != null)
                {
                    foreach (_IPenManagerEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
                    {
                        // The cookie from each sink's advise is what Unadvise needs to stop the
                        // engine calling that sink.
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    this.m_aEventSinkHelpers.Clear();
                    // Drops the runtime wrapper's reference to the connection point once every
                    // sink is unadvised.
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // A failing Unadvise skips the rest of the teardown, and the catch keeps that
                // exception from leaving the finalizer; the lock is released here either way.
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}
