/*
 * Writes plain text, a password or both to the clipboard, or just empties it, as the
 * single-threaded apartment (STA) work that StaHelper runs. One static lock makes each instance's
 * clipboard calls in this process wait for the others. Work always clears the clipboard first, and
 * a password set afterwards replaces any text set just before it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using LanraTro;
using SafeLib.Data;

namespace ClipboardLib.Sta
{
	class SetClipboardHelper : StaHelper, IDisposable
	{
		readonly IntPtr _windowHandle;

		private static readonly object s_SyncRoot = new object();

		string _data;

		Password _password;

		public SetClipboardHelper(IntPtr windowHandle, string data = null, Password password = null)
		{
			_windowHandle = windowHandle;
			_data = data;
			_password = password;
		}

		protected override unsafe void Work()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(s_SyncRoot, ref lockTaken);

				Clipboard.Clear();

				if (!string.IsNullOrEmpty(_data))
					Clipboard.SetText(_data);

				// The password is copied into a new string for SetText, that string's characters
				// are overwritten with zeros in place after the call, and the char array is then
				// cleared.
				if (_password != null)
				{
					char[] array = _password.GetCharArray();

					fixed (char* p = array)
					{
						string text = new string(p, 0, array.Length);

						fixed (char* s = text)
						{
							for (int i = 0; i < array.Length; i++)
								s[i] = array[i];

							Clipboard.SetText(text);
							for (int i = 0; i < array.Length; i++)
								s[i] = char.MinValue;
						}
						text = null;
					}

					SecureTextBoxHelper.ClearArray(array);
					array = null;
				}
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(s_SyncRoot);
			}
		}

		protected override void Clear()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(s_SyncRoot, ref lockTaken);

				Clipboard.Clear();
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(s_SyncRoot);
			}
		}

		public void Dispose()
		{
			_data = null;
			_password = null;
		}
	}
}
