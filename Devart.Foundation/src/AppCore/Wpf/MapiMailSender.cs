/*
 * Opens the mail client's send dialog for one recipient through Simple MAPI, building the native
 * Message, RecipDesc and FileDesc structures in unmanaged memory. Strings are UTF-8 when the
 * default mail client sets SupportUTF8 in the registry and Encoding.Default otherwise, each copied
 * into its own zero-terminated block that is freed after SendMail returns or anything throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;

namespace Devart.AppCore.Wpf {
    /// <summary>
    /// Provides the mail sender based on Windows MAPI.
    /// </summary>
    internal static class MapiMailSender {

        /// <summary>
        /// Only the address is required; a null name, subject or message becomes a zero pointer and
        /// a null attachments list a zero file count, and parentWnd becomes the owner of the
        /// dialog.
        /// </summary>
        internal static void Send(string mailToAddress, string mailToName, string subject, string message, IList<string> attachments, IntPtr parentWnd) {
            if (string.IsNullOrEmpty(mailToAddress)) {
                throw new ArgumentNullException("mailToAddress");
            }

            MAPI.RecipDesc recipFrom = new MAPI.RecipDesc();
            recipFrom.Class = MAPI.MAPI_ORIG;
            MAPI.RecipDesc recipTo = new MAPI.RecipDesc();
            recipTo.Class = MAPI.MAPI_TO;
            MAPI.Message msg = new MAPI.Message();
            // RecipientCount is 1 because RecipientArray below holds only recipTo; recipFrom has
            // just its Class set and goes separately into OriginatorRecipient.
            msg.RecipientCount = 1;
            //
            Encoding enc;
            // UTF-8 needs both an OS major version of 6 or higher and the registry flag; otherwise
            // msg.Reserved stays 0 and strings use Encoding.Default.
            if (Environment.OSVersion.Version.Major >= 6 && IsUTF8Supported()) {
                 enc = Encoding.UTF8;
                 msg.Reserved = MAPI.MAPI_CHARSET_UNICODE;
            }
            else {
                 enc = Encoding.Default;
            }
            //
            List<IntPtr> pointersToFree = new List<IntPtr>();
            // Each allocation is added to pointersToFree right after it is made, so the finally
            // block frees it even when a later step or SendMail throws; zero pointers from null
            // strings are listed too and skipped there.
            try {
                // Prepare mapi structures
                recipTo.Address = Marshal("SMTP:" + mailToAddress, enc);
                // The address is prefixed with the transport name, so "user@host" is sent as
                // "SMTP:user@host".
                pointersToFree.Add(recipTo.Address);
                // The recipient's display name is taken from mailToName, which may be null.
                // Marshal turns null into IntPtr.Zero.
                recipTo.Name = Marshal(mailToName, enc);
                pointersToFree.Add(recipTo.Name);
                //
                msg.Subject = Marshal(subject, enc);
                pointersToFree.Add(msg.Subject);
                msg.NoteText = Marshal(message, enc);
                pointersToFree.Add(msg.NoteText);
                //
                msg.OriginatorRecipient = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(MAPI.RecipDesc)));
                pointersToFree.Add(msg.OriginatorRecipient);
                System.Runtime.InteropServices.Marshal.StructureToPtr(recipFrom, msg.OriginatorRecipient, false);
                msg.RecipientArray = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(MAPI.RecipDesc)));
                pointersToFree.Add(msg.RecipientArray);
                // StructureToPtr copies recipTo's current field values into the fresh block, with
                // fDeleteOld false since it holds nothing yet, so Address and Name must be
                // assigned before this call.
                System.Runtime.InteropServices.Marshal.StructureToPtr(recipTo, msg.RecipientArray, false);
                //
                if (attachments != null && attachments.Count > 0) {
                    int fileDescSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MAPI.FileDesc));
                    //
                    msg.FileCount = attachments.Count;
                    // One contiguous block holds all descriptors, and element i sits at FileArray
                    // + i * fileDescSize; with a 24-byte descriptor the third attachment (i = 2)
                    // starts at byte 48.
                    msg.FileArray = System.Runtime.InteropServices.Marshal.AllocHGlobal(fileDescSize * attachments.Count);
                    pointersToFree.Add(msg.FileArray);
                    //
                    for (int i = 0; i < attachments.Count; i++) {
                        MAPI.FileDesc fileDesc = new MAPI.FileDesc();
                        fileDesc.Position = -1;
                        // Allocate an attachment path
                        fileDesc.Path = Marshal(attachments[i], enc);
                        pointersToFree.Add(fileDesc.Path);
                        //
                        System.Runtime.InteropServices.Marshal.StructureToPtr(fileDesc, (IntPtr)(((long)msg.FileArray) + i * fileDescSize), false);
                    }
                }
                // Send mail
                int result = MAPI.SendMail(IntPtr.Zero, parentWnd, ref msg, MAPI.MAPI_DIALOG, 0);

                // Any nonzero code, including MAPI_E_USER_ABORT from a cancelled dialog, is thrown
                // as MapiException, and the finally block still frees every block.
                if (result != MAPI.SUCCESS_SUCCESS) {
                    MAPI.Check(result);
                }
            }
            finally {
                // Free allocated memory
                for (int i = 0; i < pointersToFree.Count; i++) {
                    if (pointersToFree[i] != IntPtr.Zero) {
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(pointersToFree[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a caller-owned HGlobal block, or IntPtr.Zero for null, with four zero bytes
        /// after the encoded text as terminator: "abc" in UTF-8 takes 3 bytes, so a 7-byte block
        /// gets zeros at offsets 3 to 6.
        /// </summary>
        private static IntPtr Marshal(string value, Encoding enc) {
            if (value == null) {
                return IntPtr.Zero;
            }
            // Marshal a value
            byte[] bytes = enc.GetBytes(value);
            IntPtr bytesPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(bytes.Length + 4);
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, bytesPtr, bytes.Length);
            System.Runtime.InteropServices.Marshal.WriteInt32((IntPtr)(((long)bytesPtr) + bytes.Length), 0);
            return bytesPtr;
        }

        /// <summary>
        /// Reads the default value of HKLM\SOFTWARE\Clients\Mail as the client name, then that
        /// client's SupportUTF8; only a nonzero value of the four integer types counts, so a string
        /// value, a missing key or any exception gives false.
        /// </summary>
        private static bool IsUTF8Supported() {
            RegistryKey rk = null;
            try {
                rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Clients\\Mail", false);
                if (rk != null) {
                    string mailClient = rk.GetValue(string.Empty) as string;
                    if (!string.IsNullOrEmpty(mailClient)) {
                        //
                        RegistryKey mapiClient = null;
                        try {
                            mapiClient = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Clients\\Mail\\" + mailClient, false);
                            if (mapiClient != null) {
                                object value = mapiClient.GetValue("SupportUTF8");
                                if (value != null) {
                                    if ((value is Int32) && ((Int32)value != 0)) {
                                        return true;
                                    }
                                    else if ((value is UInt32) && ((UInt32)value != 0)) {
                                        return true;
                                    }
                                    else if ((value is Int64) && ((Int64)value != 0)) {
                                        return true;
                                    }
                                    else if ((value is UInt64) && ((UInt64)value != 0)) {
                                        return true;
                                    }
                                }
                            }
                        }
                        finally {
                            if (mapiClient != null) {
                                mapiClient.Close();
                            }
                        }
                    }
                }
            }
            catch { }
            finally {
                if (rk != null) {
                    rk.Close();
                }
            }
            return false;
        }
    }
}
