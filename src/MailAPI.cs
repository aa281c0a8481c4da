/*
 * Opens the default mail client's compose window with files attached, through Windows Simple MAPI
 * (MAPISendMail in MAPI32.DLL with MAPI_DIALOG).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace DaltaTix
{
    /// <summary>
    /// Paths build up across calls; nothing in this class removes them.
    /// </summary>
    public class MailAPI
    {
        /// <summary>
        /// Fields follow Simple MAPI's MapiMessage layout in order; as a class it is passed to
        /// MAPISendMail by reference, matching the pointer the native call takes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        /// <summary>
        /// Follows Simple MAPI's MapiFileDesc; a position of -1 leaves the attachment's place in
        /// the body to the mail client.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        class MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        const int MAPI_LOGON_UI = 0x1;
        const int MAPI_DIALOG = 0x8;

        List<string> attachments = new List<string>();

        public void AddAttachment(string path)
        {
            attachments.Add(path);
        }

        /// <summary>
        /// Opens the compose window with the subject, body and attachments; returns MAPI's code
        /// (0 when sent, 1 when the user cancelled).
        /// </summary>
        public int SendMailPopup(string subject, string body)
        {
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            // All MapiFileDesc entries sit back to back in one unmanaged block, size bytes apart,
            // which is the array the files pointer must reference.
            IntPtr files = Marshal.AllocHGlobal(size * attachments.Count);
            for (int i = 0; i < attachments.Count; i++)
            {
                MapiFileDesc file = new MapiFileDesc { position = -1, path = attachments[i], name = Path.GetFileName(attachments[i]) };
                Marshal.StructureToPtr(file, files + i * size, false);
            }
            MapiMessage message = new MapiMessage { subject = subject, noteText = body, fileCount = attachments.Count, files = files };
            try
            {
                // With no session, MAPI_LOGON_UI allows a logon dialog if one is needed, and
                // MAPI_DIALOG shows the compose window rather than sending at once.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_DIALOG | MAPI_LOGON_UI, 0);
            }
            finally
            {
                // DestroyStructure frees the ANSI strings StructureToPtr allocated for each entry,
                // so it must run before FreeHGlobal releases the block holding their pointers.
                for (int i = 0; i < attachments.Count; i++)
                    Marshal.DestroyStructure(files + i * size, typeof(MapiFileDesc));
                Marshal.FreeHGlobal(files);
            }
        }
    }
}
