/*
 * Connects .NET event subscriptions to a COM connection point. Each add_ accessor finds the
 * connection point on the wrapped container if needed, then creates a new sink helper, advises it
 * to get a cookie, and stores the handler on that helper. Each remove_ accessor drops the first
 * helper holding an equal handler for its event and unadvises that helper's cookie. All five
 * events share one connection point and one helper list, guarded by a lock on the provider; when
 * the last helper goes, both are released and reset, so the next add starts again from Init.
 */
namespace JalvoLio
{
	
	
	
	internal sealed partial class _IPenManagerEvents_EventProvider: _IPenManagerEvents_Event, System.IDisposable
	{
		/// <summary>
		/// Set only by the constructor; the cast there throws InvalidCastException if the passed
		/// object does not implement this interface.
		/// </summary>
		private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Holds one sink helper per subscribed handler, for every event kind together; it is null
		/// before Init and again after the last removal.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;

		/// <summary>
		/// A null value means not yet set up or fully torn down, and the add_ accessors test it to
		/// decide whether to call Init.
		/// </summary>
		private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Runs only from add_ accessors, under the lock, while m_ConnectionPoint is null; it
		/// always starts a fresh, empty helper list.
		/// </summary>
		private void Init ()
		{
			System.Runtime.InteropServices.UCOMIConnectionPoint connectionPoint = null;
		
			// Identifier of the outgoing interface whose connection point is requested;
			// FindConnectionPoint takes it by ref.
			System.Guid g = new System.Guid(new byte[] { 0x35, 0x87, 0x88, 0xa4, 0xde, 0x46, 0x7a, 0x4b, 0xa9, 0x33, 0x7c, 0x27, 0x56, 0x73, 0xb2, 0x32 });
			this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out connectionPoint);
		
			this.m_ConnectionPoint = (System.Runtime.InteropServices.UCOMIConnectionPoint) connectionPoint;
			this.m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		public void add_UnsupportedPenDocked(_IPenManagerEvents_UnsupportedPenDockedEventHandler value)
		{
			// Locking on this serializes every add and remove accessor of this provider, so Init,
			// Advise and list updates never interleave.
			System.Threading.Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint == null) this.Init();
		
				// Each subscription gets its own helper and its own Advise, so two handlers mean
				// two COM connections; only this event's delegate field is set, the others stay
				// null.
				_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = new _IPenManagerEvents_SinkHelper();
				int cookie = 0;
		
				this.m_ConnectionPoint.Advise(_IPenManagerEvents__SinkHelper, out cookie);
				// The cookie is kept so that removal can Unadvise exactly this connection.
				_IPenManagerEvents__SinkHelper.m_dwCookie = cookie;
				_IPenManagerEvents__SinkHelper.m_UnsupportedPenDockedDelegate = value;
				// If Advise throws, the helper is never added and the finally block still releases
				// the lock.
				this.m_aEventSinkHelpers.Add(_IPenManagerEvents__SinkHelper);
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		public void remove_UnsupportedPenDocked(_IPenManagerEvents_UnsupportedPenDockedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try {
				// Taken before RemoveAt, so count includes the helper about to be removed.
				int count = this.m_aEventSinkHelpers.Count;
				for (int index = 0; index < count; ++index)
				{
					_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = (_IPenManagerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
					// The null check skips helpers registered for other events; delegate Equals
					// compares target and method, so an equal but distinct delegate instance still
					// matches. Only the first match is removed, so a handler added twice needs two
					// removals.
					if (_IPenManagerEvents__SinkHelper.m_UnsupportedPenDockedDelegate != null && _IPenManagerEvents__SinkHelper.m_UnsupportedPenDockedDelegate.Equals(value))
					{
						this.m_aEventSinkHelpers.RemoveAt(index);
						this.m_ConnectionPoint.Unadvise(_IPenManagerEvents__SinkHelper.m_dwCookie);
						
						// Example: with one helper, count is 1, the list is now empty, so the
						// connection point is released and both fields become null, and the next
						// add_ runs Init again. With count 2, one helper remains and the
						// connection is kept.
						if (count <= 1) {
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
						}
						// Stops the loop because the list has shrunk and the later indices have
						// shifted.
						break;
					} 
				}
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same steps as add_UnsupportedPenDocked, with the handler kept in
		/// m_LocalCopyProgressDelegate.
		/// </summary>
		public void add_LocalCopyProgress(_IPenManagerEvents_LocalCopyProgressEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint == null) this.Init();
		
				_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = new _IPenManagerEvents_SinkHelper();
				int cookie = 0;
		
				this.m_ConnectionPoint.Advise(_IPenManagerEvents__SinkHelper, out cookie);
				_IPenManagerEvents__SinkHelper.m_dwCookie = cookie;
				_IPenManagerEvents__SinkHelper.m_LocalCopyProgressDelegate = value;
				this.m_aEventSinkHelpers.Add(_IPenManagerEvents__SinkHelper);
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same matching and teardown as remove_UnsupportedPenDocked, comparing
		/// m_LocalCopyProgressDelegate.
		/// </summary>
		public void remove_LocalCopyProgress(_IPenManagerEvents_LocalCopyProgressEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try {
				int count = this.m_aEventSinkHelpers.Count;
				for (int index = 0; index < count; ++index)
				{
					_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = (_IPenManagerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
					if (_IPenManagerEvents__SinkHelper.m_LocalCopyProgressDelegate != null && _IPenManagerEvents__SinkHelper.m_LocalCopyProgressDelegate.Equals(value))
					{
						this.m_aEventSinkHelpers.RemoveAt(index);
						this.m_ConnectionPoint.Unadvise(_IPenManagerEvents__SinkHelper.m_dwCookie);
						
						if (count <= 1) {
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
						}
						break;
					} 
				}
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same steps as the other add_ accessors, with the handler kept in m_PenUnlockedDelegate.
		/// </summary>
		public void add_PenUnlocked(_IPenManagerEvents_PenUnlockedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint == null) this.Init();
		
				_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = new _IPenManagerEvents_SinkHelper();
				int cookie = 0;
		
				this.m_ConnectionPoint.Advise(_IPenManagerEvents__SinkHelper, out cookie);
				_IPenManagerEvents__SinkHelper.m_dwCookie = cookie;
				_IPenManagerEvents__SinkHelper.m_PenUnlockedDelegate = value;
				this.m_aEventSinkHelpers.Add(_IPenManagerEvents__SinkHelper);
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Matches on m_PenUnlockedDelegate; otherwise it works like the other remove_ accessors.
		/// </summary>
		public void remove_PenUnlocked(_IPenManagerEvents_PenUnlockedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try {
				int count = this.m_aEventSinkHelpers.Count;
				for (int index = 0; index < count; ++index)
				{
					_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = (_IPenManagerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
					if (_IPenManagerEvents__SinkHelper.m_PenUnlockedDelegate != null && _IPenManagerEvents__SinkHelper.m_PenUnlockedDelegate.Equals(value))
					{
						this.m_aEventSinkHelpers.RemoveAt(index);
						this.m_ConnectionPoint.Unadvise(_IPenManagerEvents__SinkHelper.m_dwCookie);
						
						if (count <= 1) {
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
						}
						break;
					} 
				}
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same steps as the other add_ accessors, with the handler kept in m_PenUndockedDelegate.
		/// </summary>
		public void add_PenUndocked(_IPenManagerEvents_PenUndockedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint == null) this.Init();
		
				_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = new _IPenManagerEvents_SinkHelper();
				int cookie = 0;
		
				this.m_ConnectionPoint.Advise(_IPenManagerEvents__SinkHelper, out cookie);
				_IPenManagerEvents__SinkHelper.m_dwCookie = cookie;
				_IPenManagerEvents__SinkHelper.m_PenUndockedDelegate = value;
				this.m_aEventSinkHelpers.Add(_IPenManagerEvents__SinkHelper);
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Matches on m_PenUndockedDelegate; the last removal also releases the shared connection
		/// point.
		/// </summary>
		public void remove_PenUndocked(_IPenManagerEvents_PenUndockedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try {
				int count = this.m_aEventSinkHelpers.Count;
				for (int index = 0; index < count; ++index)
				{
					_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = (_IPenManagerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
					if (_IPenManagerEvents__SinkHelper.m_PenUndockedDelegate != null && _IPenManagerEvents__SinkHelper.m_PenUndockedDelegate.Equals(value))
					{
						this.m_aEventSinkHelpers.RemoveAt(index);
						this.m_ConnectionPoint.Unadvise(_IPenManagerEvents__SinkHelper.m_dwCookie);
						
						if (count <= 1) {
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
						}
						break;
					} 
				}
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same steps as the other add_ accessors, with the handler kept in m_PenDockedDelegate.
		/// </summary>
		public void add_PenDocked(_IPenManagerEvents_PenDockedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (this.m_ConnectionPoint == null) this.Init();
		
				_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = new _IPenManagerEvents_SinkHelper();
				int cookie = 0;
		
				this.m_ConnectionPoint.Advise(_IPenManagerEvents__SinkHelper, out cookie);
				_IPenManagerEvents__SinkHelper.m_dwCookie = cookie;
				_IPenManagerEvents__SinkHelper.m_PenDockedDelegate = value;
				this.m_aEventSinkHelpers.Add(_IPenManagerEvents__SinkHelper);
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Matches on m_PenDockedDelegate; otherwise it works like the other remove_ accessors.
		/// </summary>
		public void remove_PenDocked(_IPenManagerEvents_PenDockedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try {
				int count = this.m_aEventSinkHelpers.Count;
				for (int index = 0; index < count; ++index)
				{
					_IPenManagerEvents_SinkHelper _IPenManagerEvents__SinkHelper = (_IPenManagerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
					if (_IPenManagerEvents__SinkHelper.m_PenDockedDelegate != null && _IPenManagerEvents__SinkHelper.m_PenDockedDelegate.Equals(value))
					{
						this.m_aEventSinkHelpers.RemoveAt(index);
						this.m_ConnectionPoint.Unadvise(_IPenManagerEvents__SinkHelper.m_dwCookie);
						
						if (count <= 1) {
							System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
							this.m_ConnectionPoint = null;
							this.m_aEventSinkHelpers = null;
						}
						break;
					} 
				}
			} finally {
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Only stores the container; no connection point is looked up until the first add_ call.
		/// </summary>
		public _IPenManagerEvents_EventProvider (object container)
		{
			this.m_ConnectionPointContainer = (System.Runtime.InteropServices.UCOMIConnectionPointContainer) container;
		}
		
		/// <summary>
		/// Calls Finalize through reflection, and the reflected call dispatches virtually, so any
		/// finalizer defined for this object runs now; SuppressFinalize then keeps the garbage
		/// collector from running it a second time.
		/// </summary>
		public void Dispose ()
		{
			typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
			System.GC.SuppressFinalize(this);
		}
	}
}
