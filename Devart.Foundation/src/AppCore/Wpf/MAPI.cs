/*
 * Declares the Simple MAPI MAPISendMail entry point from mapi32.dll, the constants and
 * sequential-layout structures passed to it, and an exception that turns its result codes into
 * readable messages. Callers fill a Message, point it at unmanaged RecipDesc and FileDesc blocks,
 * call SendMail, and hand the returned code to Check, which throws MapiException for anything
 * other than SUCCESS_SUCCESS.
 */
using System;
using System.Runtime.InteropServices;

namespace Devart.AppCore.Wpf {

    /// <summary>
    /// Carries the raw result in ResultCode next to the text chosen by GetMapiErrorString, so a
    /// handler can branch on the code, for example MAPI_E_USER_ABORT (1) for a cancelled dialog.
    /// </summary>
    internal sealed class MapiException : Exception {
        public readonly int ResultCode;

        public MapiException(int resultCode)
            : base(GetMapiErrorString(resultCode)) {
            this.ResultCode = resultCode;
        }

        /// <summary>
        /// Maps each known code to a fixed message; codes without a case, such as MAPI_E_FAILURE
        /// (2), code 7 which has no constant, or any negative value, fall through to the generic
        /// text at the end.
        /// </summary>
        private static string GetMapiErrorString(int resultCode) {
            switch (resultCode) {
                case MAPI.SUCCESS_SUCCESS:
                    return "The MAPI call succeeded.";
                case MAPI.MAPI_E_USER_ABORT:
                    return "The user canceled one of the dialog boxes.";
                case MAPI.MAPI_E_LOGIN_FAILURE:
                    return "There was no default logon, and the user failed to log on successfully when the logon dialog box was displayed.";
                case MAPI.MAPI_E_DISK_FULL:
                    return "An attachment could not be written to a temporary file because there was not enough space on the disk.";
                case MAPI.MAPI_E_INSUFFICIENT_MEMORY:
                    return "There was insufficient memory to proceed.";
                case MAPI.MAPI_E_ACCESS_DENIED:
                    return "Access denied.";
                case MAPI.MAPI_E_TOO_MANY_SESSIONS:
                    return "The user had too many sessions open simultaneously.";
                case MAPI.MAPI_E_TOO_MANY_FILES:
                    return "There were too many file attachments.";
                case MAPI.MAPI_E_TOO_MANY_RECIPIENTS:
                    return "There were too many recipients.";
                case MAPI.MAPI_E_ATTACHMENT_NOT_FOUND:
                    return "The specified attachment was not found.";
                case MAPI.MAPI_E_ATTACHMENT_OPEN_FAILURE:
                    return "The specified attachment could not be opened.";
                case MAPI.MAPI_E_ATTACHMENT_WRITE_FAILURE:
                    return "An attachment could not be written to a temporary file. Check directory permissions.";
                case MAPI.MAPI_E_UNKNOWN_RECIPIENT:
                    return "A recipient did not appear in the address list.";
                case MAPI.MAPI_E_BAD_RECIPTYPE:
                    return "The type of a recipient was not MAPI_TO, MAPI_CC, or MAPI_BCC.";
                case MAPI.MAPI_E_NO_MESSAGES:
                    return "A matching message could not be found.";
                case MAPI.MAPI_E_INVALID_MESSAGE:
                    return "An invalid message identifier was passed in the lpszSeedMessageID parameter.";
                case MAPI.MAPI_E_TEXT_TOO_LARGE:
                    return "The text in the message was too large.";
                case MAPI.MAPI_E_INVALID_SESSION:
                    return "An invalid session handle was passed in the lhSession parameter.";
                case MAPI.MAPI_E_TYPE_NOT_SUPPORTED:
                    return "Type not supported.";
                case MAPI.MAPI_E_AMBIGUOUS_RECIPIENT:
                    return "The recipient requested has not been or could not be resolved to a unique address list entry.";
                case MAPI.MAPI_E_MESSAGE_IN_USE:
                    return "Message in use by another process.";
                case MAPI.MAPI_E_NETWORK_FAILURE:
                    return "Network failure.";
                case MAPI.MAPI_E_INVALID_EDITFIELDS:
                    return "The value of the nEditFields parameter was outside the range of 0 through 4.";
                case MAPI.MAPI_E_INVALID_RECIPS:
                    return "One or more recipients were invalid or did not resolve to any address.";
                case MAPI.MAPI_E_NOT_SUPPORTED:
                    return "Not supported.";
            }
            return "One or more unspecified errors occurred.";
        }
    }

    /// <summary>
    /// The constant values are passed to the native function or compared with its return unchanged,
    /// so they must keep exactly these numbers.
    /// </summary>
    internal static class MAPI {
        // Function
        [DllImport("mapi32.dll", EntryPoint = "MAPISendMail")]
        internal static extern int SendMail(IntPtr lhSession, IntPtr ulUIParam, ref Message lpMessage, int flFlags, int ulReserved);
        // Recipient flags
        internal const int MAPI_ORIG = 0;
        /// <summary>
        /// Recipient classes stored in RecipDesc.Class; MapiMailSender uses MAPI_ORIG for the
        /// originator and MAPI_TO for its single recipient.
        /// </summary>
        internal const int MAPI_TO = 1;
        internal const int MAPI_CC = 2;
        internal const int MAPI_BCC = 3;
        // SendMail flags
        internal const int MAPI_DIALOG = 8;
        // Message flags
        internal const int MAPI_RECEIPT_REQUESTED = 0x02;
        // Message charset
        internal const int MAPI_CHARSET_UNICODE = 65001;
        // Result codes
        internal const int SUCCESS_SUCCESS = 0;
        /// <summary>
        /// Codes run from 1 to 26 except 7; Check treats each of them, and any other nonzero value,
        /// as a failure.
        /// </summary>
        internal const int MAPI_E_USER_ABORT = 1;
        internal const int MAPI_E_FAILURE = 2;
        internal const int MAPI_E_LOGIN_FAILURE = 3;
        internal const int MAPI_E_DISK_FULL = 4;
        internal const int MAPI_E_INSUFFICIENT_MEMORY = 5;
        internal const int MAPI_E_ACCESS_DENIED = 6;
        internal const int MAPI_E_TOO_MANY_SESSIONS = 8;
        internal const int MAPI_E_TOO_MANY_FILES = 9;
        internal const int MAPI_E_TOO_MANY_RECIPIENTS = 10;
        internal const int MAPI_E_ATTACHMENT_NOT_FOUND = 11;
        internal const int MAPI_E_ATTACHMENT_OPEN_FAILURE = 12;
        internal const int MAPI_E_ATTACHMENT_WRITE_FAILURE = 13;
        internal const int MAPI_E_UNKNOWN_RECIPIENT = 14;
        internal const int MAPI_E_BAD_RECIPTYPE = 15;
        internal const int MAPI_E_NO_MESSAGES = 16;
        internal const int MAPI_E_INVALID_MESSAGE = 17;
        internal const int MAPI_E_TEXT_TOO_LARGE = 18;
        internal const int MAPI_E_INVALID_SESSION = 19;
        internal const int MAPI_E_TYPE_NOT_SUPPORTED = 20;
        internal const int MAPI_E_AMBIGUOUS_RECIPIENT = 21;
        internal const int MAPI_E_MESSAGE_IN_USE = 22;
        internal const int MAPI_E_NETWORK_FAILURE = 23;
        internal const int MAPI_E_INVALID_EDITFIELDS = 24;
        internal const int MAPI_E_INVALID_RECIPS = 25;
        internal const int MAPI_E_NOT_SUPPORTED = 26;

        // Attachment
        [StructLayout(LayoutKind.Sequential)]
        internal struct FileDesc {
            /// <summary>
            /// Sequential layout keeps the fields in declaration order when marshaled, so adding,
            /// removing or reordering them shifts every later offset the native side reads. Path,
            /// FileName and FileType hold pointers to zero-terminated strings owned by the caller.
            /// </summary>
            public int Reserved;
            public int Flags;
            public int Position;
            public IntPtr Path;
            public IntPtr FileName;
            public IntPtr FileType;
        }
        // Recipient
        [StructLayout(LayoutKind.Sequential)]
        internal struct RecipDesc {
            /// <summary>
            /// Class takes one of the recipient constants above; Name and Address are caller-owned
            /// string pointers, and EIDSize and EntryID stay zero when no entry identifier is
            /// supplied.
            /// </summary>
            public int Reserved;
            public int Class;
            public IntPtr Name;
            public IntPtr Address;
            public int EIDSize;
            public IntPtr EntryID;
        }
        // Message
        [StructLayout(LayoutKind.Sequential)]
        internal struct Message {
            /// <summary>
            /// Reserved carries MAPI_CHARSET_UNICODE when MapiMailSender encodes strings as UTF-8
            /// and stays 0 otherwise.
            /// </summary>
            public int Reserved;
            public IntPtr Subject;
            public IntPtr NoteText;
            public IntPtr MessageType;
            public IntPtr DateReceived;
            public IntPtr ConversationID;
            public int Flags;
            /// <summary>
            /// OriginatorRecipient points to one RecipDesc, while RecipientArray and FileArray
            /// point to contiguous blocks of RecipientCount and FileCount entries, so each count
            /// must match its block.
            /// </summary>
            public IntPtr OriginatorRecipient;
            public int RecipientCount;
            public IntPtr RecipientArray;
            public int FileCount;
            public IntPtr FileArray;
        }

        /// <summary>
        /// Returns silently for SUCCESS_SUCCESS and throws MapiException for every other code, so a
        /// cancelled dialog also surfaces as an exception.
        /// </summary>
        internal static void Check(int resultCode) {
            if (resultCode != SUCCESS_SUCCESS) {
                throw new MapiException(resultCode);
            }
        }
    }
}
