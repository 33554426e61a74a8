/*
 * Keeps every live item in a static set so that only the item that last wrote to the clipboard
 * wipes it. Each Add call marks all other items as overwritten, then starts a background write
 * without waiting for it to finish. Clear, which Dispose also calls, does nothing for an item
 * marked as overwritten; otherwise it writes filler text, waits for that write, and then empties
 * the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using ClipboardLib.Sta;
using SafeLib.Data;

namespace ClipboardLib
{
	public class TempClipboardItem : IDisposable
	{
		private static readonly object s_SyncRoot = new object();

		private static readonly ISet<TempClipboardItem> s_Items = new HashSet<TempClipboardItem>();

		private IntPtr _wndPtr;

		internal bool ClipboardOverwrittenByOtherObject { private get; set; }

		public TempClipboardItem(IntPtr wndPtr)
		{
			_wndPtr = wndPtr;

			lock (s_SyncRoot)
			{
				s_Items.Add(this);
			}
		}

		public void Dispose()
		{
			Clear();

			lock (s_SyncRoot)
			{
				s_Items.Remove(this);
			}
		}

		public void AddString(string stringToAdd)
		{
			BlockCleaningClipboardByOtherObjects(this);

			lock (s_SyncRoot)
			{
				ClipboardOverwrittenByOtherObject = false;
				SetText(stringToAdd);
			}
		}

		public void AddPassword(Password password)
		{
			BlockCleaningClipboardByOtherObjects(this);

			lock (s_SyncRoot)
			{
				ClipboardOverwrittenByOtherObject = false;
				SetText(password);
			}
		}

		public void AddPassword(SecureString secureString)
		{
			BlockCleaningClipboardByOtherObjects(this);

			lock (s_SyncRoot)
			{
				ClipboardOverwrittenByOtherObject = false;
				// Wraps the SecureString in a Password so it goes through the same char-array path
				// as AddPassword(Password).
				var password = new Password(null);
				password.SetSecureText(secureString);
				SetText(password);
			}
		}

		private void SetText(Password password)
		{
			// Empty data makes Work skip the plain-text write, so only the password ends up on the
			// clipboard.
			var helper = new SetClipboardHelper(_wndPtr, "", password);
			helper.Go();
		}

		private SetClipboardHelper SetText(string text)
		{
			var helper = new SetClipboardHelper(_wndPtr, text, null);
			helper.Go();
			return helper;
		}

		private void ClearClipboard()
		{
			var helper = new SetClipboardHelper(_wndPtr, null, null);
			helper.Reset();
		}

		private static void BlockCleaningClipboardByOtherObjects(TempClipboardItem ignoredTempClipboardItem)
		{
			lock (s_SyncRoot)
			{
				foreach (TempClipboardItem item in s_Items.Where(item => item != ignoredTempClipboardItem))
				{
					item.ClipboardOverwrittenByOtherObject = true;
				}
			}
		}

		public void Clear()
		{
			if (ClipboardOverwrittenByOtherObject)
				return;

			Thread.Sleep(500);

			lock (s_SyncRoot)
			{
				string data = DateTime.Now.Ticks.ToString();
				// The filler is the current tick count, read five times and joined into one string
				// of digits.
				for (int i = 0; i < 4; i++) data += DateTime.Now.Ticks.ToString();
				// The clipboard is cleared only once it holds the overwriting text.
				SetText(data).WaitForCompletion();

				ClearClipboard();
			}
		}
	}
}
