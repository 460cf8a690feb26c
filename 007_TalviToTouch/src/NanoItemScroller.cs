using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TalviTo.Touch.Controls;
using TalviTo.Touch.Properties;
using Timer = System.Threading.Timer;

namespace TalviTo.Touch
{
	/// <summary>
	/// Turns presses on four managed buttons into Scrolled events, delivered through the context
	/// captured on the first press.
	/// </summary>
	public class NanoItemScroller : IDisposable
	{
		public NanoItemScroller()
		{
			// Setup callback for System.Threading.Timer
			m_AsyncCallback = OnScrolled;

			// We are going to use System.Threading.Timer instead of Timer Control. Create now but don't
			// start.
			var tickHandler = new TimerCallback(OnTick);
			// A due time of Timeout.Infinite creates the timer stopped. Field initializers have
			// already run, so the period is 100 ms.
			m_Timer = new Timer(tickHandler, null, Timeout.Infinite, m_TimerPeriodMS);
		}

		// Dispose() calls Dispose(true)
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// The bulk of the clean-up code is implemented in Dispose(bool)
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_Disposed == false)
				{
					if (m_Timer != null)
					{
						m_Timer.Dispose();
						// With no operation, any later PostScroll posts nothing.
						m_AsyncOp = null;
					}
				}

				// Further calls do nothing.
				m_Disposed = true;
			}
		}

		public bool PageNavMultiLine
		{
			get { return m_PageNavMultiLine; }
			set { m_PageNavMultiLine = value; }
		}

		public static Icon GetFileIcon(bool bNanoIcon)
		{
			if (bNanoIcon)
			{
				return Resources.NS_GreenBall;
			}
			return Resources.File_32x32;
		}

		public static Icon GetFolderIcon()
		{
			return Resources.Folder_32x32;
		}

		public static Icon GetFolderUpIcon()
		{
			return Resources.FolderUp_32x32;
		}

		public static Icon GetFolderZipIcon()
		{
			return Resources.FolderZip_32x32;
		}

		/// <summary>
		/// Tells the scroller about the buttons it is to manage
		/// </summary>
		/// <param name="head">Button for Scroll to Top</param>
		/// <param name="up">Button for Scroll Up one page</param>
		/// <param name="down">Button for Scroll Down one page</param>
		/// <param name="tail">Button for Scroll to Bottom</param>
		public void Manage(NanoScrollButton head, NanoScrollButton up, NanoScrollButton down, NanoScrollButton tail)
		{
			m_HeadBtn = head;
			m_PageUpBtn = up;
			m_PageDownBtn = down;
			m_TailBtn = tail;

			// Subscribe to button events
			m_HeadBtn.MouseDown += HeadBtn_MouseDown;
			m_HeadBtn.MouseUp += OnMouseUp;
			m_PageUpBtn.MouseDown += PageUpBtn_MouseDown;
			m_PageUpBtn.MouseUp += OnMouseUp;
			m_PageDownBtn.MouseDown += PageDownBtn_MouseDown;
			m_PageDownBtn.MouseUp += OnMouseUp;
			m_TailBtn.MouseDown += TailBtn_MouseDown;
			m_TailBtn.MouseUp += OnMouseUp;
		}

		/// <summary>
		/// Enables/Disables timer
		/// </summary>
		/// <param name="bEnable">True to enable, false to disable.</param>
		private void EnableTimer(bool bEnable)
		{
			try
			{
				var dueTime = (bEnable == true) ? m_TimerDelayMS : Timeout.Infinite;
				m_Timer.Change(dueTime, m_TimerPeriodMS);
				m_IsTimerEnabled = bEnable;
			}
			catch (Exception)
			{
				// If Change throws, the flag is cleared so the next press still posts its first
				// scroll.
				m_IsTimerEnabled = false;
			}
		}

		private void HandleMouseDown()
		{
			m_IsButtonDown = true;

			if (m_AsyncOp == null)
			{
				// Created on the first press, inside a button event, so it captures the UI
				// thread's context and later posts from timer threads land there.
				m_AsyncOp = AsyncOperationManager.CreateOperation(default(Guid));
			}

			// While the timer runs, a new press posts nothing more, so held page buttons never
			// double-scroll.
			if (m_IsTimerEnabled == false)
			{
				// First Post will have no delay
				if (m_ScrollByPage == true)
				{
					// Only page buttons repeat: one immediate scroll, then the first tick after
					// 200 ms and one every 100 ms. Top and bottom post once.
					EnableTimer(true);
				}
				PostScroll();
			}
		}

		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			m_IsButtonDown = false;
			EnableTimer(false);
		}

		private void OnScrolled(object arg)
		{
			// Fire the scroll event
			if (Scrolled != null)
			{
				Scrolled.Invoke(arg as NanoScrollEventArgs);
			}
		}

		/// <summary>
		/// Called from the Timer thread every m_TimerPeriodMS milliseconds once timer is enabled.
		/// This is running in a background thread!
		/// </summary>
		/// <param name="sender">Object sending the event</param>
		private void OnTick(object sender)
		{
			// Bail if busy
			if (m_IsBusy == false)
			{
				// Timer callbacks run on pool threads and can overlap, so a tick is skipped while
				// an earlier one is still running.
				m_IsBusy = true;
				// Was the Button released?
				if (m_IsButtonDown == false)
				{

					// A tick that comes after release stops the timer instead of scrolling.
					EnableTimer(false);
				}
				else
				{
					PostScroll();
				}
				m_IsBusy = false;
			}
		}

		/// <summary>
		/// Sends the scroll command
		/// </summary>
		private void PostScroll()
		{
			var scrollDir = NanoScrollDirection.Down;
			if (m_ScrollUp == true)
			{
				scrollDir = NanoScrollDirection.Up;
			}

			var scrollAmt = NanoScrollAmount.All;
			if (m_ScrollByPage == true)
			{
				scrollAmt = m_PageNavMultiLine ? NanoScrollAmount.PageMulti : NanoScrollAmount.Page;
			}
			var args = new NanoScrollEventArgs(scrollDir, scrollAmt);

			try
			{
				if (m_AsyncOp != null)
				{
					m_AsyncOp.Post(m_AsyncCallback, args);
				}
			}
			catch (Exception)
			{ }
		}

		// Event Handlers
		private void HeadBtn_MouseDown(object sender, MouseEventArgs e)
		{
			m_ScrollUp = true;
			m_ScrollByPage = false;
			HandleMouseDown();
		}

		private void PageDownBtn_MouseDown(object sender, MouseEventArgs e)
		{
			m_ScrollUp = false;
			m_ScrollByPage = true;
			HandleMouseDown();
		}

		private void PageUpBtn_MouseDown(object sender, MouseEventArgs e)
		{
			m_ScrollUp = true;
			m_ScrollByPage = true;
			HandleMouseDown();
		}

		private void TailBtn_MouseDown(object sender, MouseEventArgs e)
		{
			m_ScrollUp = false;
			m_ScrollByPage = false;
			HandleMouseDown();
		}

		// Events
		public event NanoScrollEventHandler Scrolled;

		// Fields
		private NanoScrollButton m_PageDownBtn;
		private NanoScrollButton m_PageUpBtn;
		private NanoScrollButton m_TailBtn;
		private NanoScrollButton m_HeadBtn;
		private Timer m_Timer;
		private int m_TimerPeriodMS = 100;	// 100ms
		private int m_TimerDelayMS = 200;	// 200ms
		private AsyncOperation m_AsyncOp;
		private SendOrPostCallback m_AsyncCallback;

		private bool m_ScrollByPage = false;
		private bool m_ScrollUp = false;
		private bool m_PageNavMultiLine = true;
		private bool m_Disposed = false;
		private bool m_IsBusy = false;
		private bool m_IsButtonDown = false;
		private bool m_IsTimerEnabled = false;
	}
}
