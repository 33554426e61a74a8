// Stand-in for the maker's system-hook library, whose real work needs Windows hooks: here the clipboard
// monitors are the X clients that own the CLIPBOARD and CLIPBOARD_MANAGER selections of the display,
// found through libX11 and the X-Resource extension (libXRes).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SystemHookListener
{
    public static class MessageListener
    {
        #region Native

        private const uint LOCAL_CLIENT_PID_MASK = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct XResClientIdSpec
        {
            public IntPtr Client;
            public uint Mask;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct XResClientIdValue
        {
            public XResClientIdSpec Spec;
            public IntPtr Length;
            public IntPtr Value;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr displayName);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XInternAtom(IntPtr display, string atomName, bool onlyIfExists);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XGetSelectionOwner(IntPtr display, IntPtr selection);

        [DllImport("libXRes.so.1")]
        private static extern int XResQueryClientIds(IntPtr display, IntPtr numSpecs, XResClientIdSpec[] clientSpecs,
                                                     out IntPtr numIds, out IntPtr clientIds);

        [DllImport("libXRes.so.1")]
        private static extern int XResGetClientPid(IntPtr clientIdValue);

        [DllImport("libXRes.so.1")]
        private static extern void XResClientIdsDestroy(IntPtr numIds, IntPtr clientIds);

        #endregion

        /// <summary>
        /// The process ids of the clipboard monitors, none twice; empty without a display or an owner.
        /// </summary>
        public static int[] GetAllClipboardMonitors()
        {
            var processIds = new List<int>();
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero)
            {
                return processIds.ToArray();
            }
            try
            {
                foreach (var selection in new[] { "CLIPBOARD", "CLIPBOARD_MANAGER" })
                {
                    IntPtr owner = XGetSelectionOwner(display, XInternAtom(display, selection, false));
                    int processId = GetProcessId(display, owner);
                    if (processId > 0 && !processIds.Contains(processId))
                    {
                        processIds.Add(processId);
                    }
                }
            }
            finally
            {
                XCloseDisplay(display);
            }
            return processIds.ToArray();
        }

        private static int GetProcessId(IntPtr display, IntPtr window)
        {
            if (window == IntPtr.Zero)
            {
                return -1;
            }
            var specs = new[] { new XResClientIdSpec { Client = window, Mask = LOCAL_CLIENT_PID_MASK } };
            IntPtr numIds;
            IntPtr clientIds;
            if (XResQueryClientIds(display, new IntPtr(specs.Length), specs, out numIds, out clientIds) != 0)
            {
                return -1;
            }
            try
            {
                int size = Marshal.SizeOf(typeof(XResClientIdValue));
                for (long i = 0; i < numIds.ToInt64(); i++)
                {
                    int processId = XResGetClientPid(new IntPtr(clientIds.ToInt64() + i * size));
                    if (processId > 0)
                    {
                        return processId;
                    }
                }
                return -1;
            }
            finally
            {
                XResClientIdsDestroy(numIds, clientIds);
            }
        }
    }
}
