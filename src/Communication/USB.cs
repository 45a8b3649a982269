/*
 * Implements the port contract over a native USB library that opens a device by vendor ID, product
 * ID and serial number. SetConnectionParameters stores these values, and Connect opens the handle
 * and starts two background threads. One waits on a receive event and, when signalled, drains
 * pending text with FromPort and raises m_eventFromPort; the other waits on an error event and
 * raises m_eventError. Disconnect clears the loop flags and joins the threads before closing the
 * handle, and Dispose and the finalizer both go through Disconnect.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace SelneRen.USP.Communication
{
    public class USB: ICommunication, IDisposable, IPortEvents
    {
        /// <summary>
        /// IDs passed to the native open call; m_vendor_id and m_product_id default to the first
        /// two.
        /// </summary>
        public const Int16 THERMO_VID = 0x0AA6;	// USB VendorID = 2742
        public const Int16 VARIOSKAN_PID = 0x0BB9;	// USB ProductID = 3001
        public const Int16 MULTIDROPCOMBI_PID = 0x034C;//836
        public const Int16 COMBINL_PID = 0x034E;//838
        public const Int16 MULTISKANFC_PID = 0x0165;

        #region DLL functions
        /// <summary>
        /// The handle from SkanItUSBOpen is kept in m_usb, and the class treats IntPtr.Zero as not
        /// connected.
        /// </summary>
        [DllImport("SkanItUSB.dll")]
        public static extern IntPtr SkanItUSBOpen(Int16 VendorID, Int16 ProductID, [MarshalAs(UnmanagedType.LPStr)] string SerialNumber);

        [DllImport("SkanItUSB.dll")]
        public static extern void SkanItUSBClose(IntPtr hConn);

        [DllImport("SkanItUSB.dll")]
        public static extern UInt32 SkanItUSBWrite(IntPtr hConn, [MarshalAs(UnmanagedType.LPStr)] string buf);

        [DllImport("SkanItUSB.dll")]
        public static extern UInt32 SkanItUSBRead(IntPtr hConn, [MarshalAs(UnmanagedType.LPArray)] Byte[] buf, Int16 bufsize);

        [DllImport("SkanItUSB.dll")]
        public static extern void SkanItUSBAbort(IntPtr hConn);

        /// <summary>
        /// Binds a Win32 event handle to a notification code (SKANITUSB_RECEIVE or SKANITUSB_ERROR)
        /// so a wait thread can block on it.
        /// </summary>
        [DllImport("SkanItUSB.dll")]
        public static extern void SkanItUSBAttachEvent(IntPtr hConn, Int16 usb_event, IntPtr u_object);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);

        [DllImport("kernel32.dll")]
        static extern IntPtr CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name);
        #endregion

        #region communication events
        public event g_eError m_eventError;
        public event g_eFromPort m_eventFromPort;
        #endregion

        // local communication interface variables
        private Int16 m_vendor_id = THERMO_VID;
        private Int16 m_product_id = VARIOSKAN_PID;
        /// <summary>
        /// Single buffer reused by every FromPort call, whether from the receive thread or a direct
        /// caller.
        /// </summary>
        private Byte[] m_usb_read_buffer = new byte[READ_BUFFER_SIZE];

        private IntPtr m_usb = IntPtr.Zero;
        /// <summary>
        /// One byte larger than the 1025 passed to each read, so the terminator scan in FromPort
        /// stays inside the array.
        /// </summary>
        const int READ_BUFFER_SIZE = 1024 + 2;
        const Int16 SKANITUSB_RECEIVE = 1;
        const Int16 SKANITUSB_TRANSMIT = 2;
        const Int16 SKANITUSB_ERROR = 4;
        const int WAIT_OBJECT_0 = 0;

        private string m_serial_number;
        /// <summary>
        /// Loop flags for the two wait threads; Connect sets them and Disconnect clears them to end
        /// the loops.
        /// </summary>
        private Boolean m_wait_receive = false;
        private Boolean m_wait_error = false;
        private Thread m_wait_response_thread;
        private Thread m_wait_error_thread;

        public USB()
        {
        }
        ~USB()
        {
            this.Dispose();
        }

        public bool ToPort(string sMessage, long iPriority)
        {
            // Returns false without calling the library when no device is open; otherwise success
            // means the write returned 1.
            if (m_usb == IntPtr.Zero)
                return false;
            if (SkanItUSBWrite(m_usb, sMessage) == 1)
                return true;
            else
                return false;
        }

        public string FromPort()
        {
            if (m_usb == IntPtr.Zero)
                return "";
            // Clearing the first byte means a read that reports success but stores nothing is seen
            // as empty and ends the drain.
            m_usb_read_buffer[0] = 0;
            StringBuilder Content = new StringBuilder(READ_BUFFER_SIZE + 10);
            Content.Append("");
            int i = 0;
            // Stops when a read fails, when a message is empty, or after 50 messages. Each message
            // ends at its first zero byte, is decoded as ASCII and gets a CRLF, so reads of "OK",
            // "42", then an empty one return "OK\r\n42\r\n".
            while (SkanItUSBRead(m_usb, m_usb_read_buffer, 1025) == 1)
            {
                if (m_usb_read_buffer[0] != 0)
                {
                    i++;
                    int data_length = 0;
                    for (; m_usb_read_buffer[data_length] != 0 && data_length < 1025; data_length++);
                    Content.Append(System.Text.Encoding.ASCII.GetString(m_usb_read_buffer, 0, data_length) + "\r\n");
                    m_usb_read_buffer[0] = 0;
                    if (i == 50)
                        return Content.ToString();
                }
                else
                    return Content.ToString();
            }
            return Content.ToString();
        }

        public void Dispose()
        {
            Disconnect();
        }

        public bool Connect()
        {
            // Closing any earlier connection first stops its threads and handle so a reconnect
            // does not leave them running.
            Disconnect();
            m_usb = SkanItUSBOpen(m_vendor_id, m_product_id, m_serial_number);
            if (m_usb != IntPtr.Zero)
            {
                // Each flag is set before its thread starts; otherwise the loop could test it
                // while still false and exit at once.
                m_wait_response_thread = new Thread(new ThreadStart(WaitResponse));
                m_wait_receive = true;
                m_wait_response_thread.Start();
                m_wait_error_thread = new Thread(new ThreadStart(WaitError));
                m_wait_error = true;
                m_wait_error_thread.Start();
                return true;
            }
            else
                return false;
        }

        unsafe void WaitResponse()
        {
            try
            {

                // Auto-reset event, so each signal is consumed by the one wait that it wakes.
                IntPtr usb_event = CreateEvent(IntPtr.Zero, false, false, null);
                SkanItUSBAttachEvent(m_usb, SKANITUSB_RECEIVE, usb_event);
                while (m_wait_receive)
                {
                    // The 10 ms timeout lets the loop notice a cleared m_wait_receive instead of
                    // blocking indefinitely.
                    if (WaitForSingleObject(usb_event, 10) == WAIT_OBJECT_0)
                    {
                        // With no subscriber the pending data is left unread.
                        if (m_eventFromPort != null)
                        {
                            try
                            {
                                string sMessage = FromPort();
                                m_eventFromPort(sMessage);
                            }
                            catch (Exception e)
                            {
                                // Exceptions from reading or from a subscriber go to m_eventError;
                                // any exception from that handler is swallowed so the loop keeps
                                // running.
                                try
                                {
                                    if (m_eventError != null)
                                        m_eventError(e.Message);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
                // Reached once m_wait_receive is cleared; releases the event created above.
                CloseHandle(usb_event);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Same polling loop as WaitResponse for the error notification; it reads nothing and
        /// reports a fixed message.
        /// </summary>
        unsafe void WaitError()
        {
            try
            {

                IntPtr usb_event = CreateEvent(IntPtr.Zero, false, false, null);
                SkanItUSBAttachEvent(m_usb, SKANITUSB_ERROR, usb_event);
                while (m_wait_error)
                {
                    if (WaitForSingleObject(usb_event, 10) == WAIT_OBJECT_0)
                    {
                        try
                        {
                            if (m_eventError != null)
                                m_eventError("USB Error");
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                CloseHandle(usb_event);
            }
            catch (Exception e)
            {

            }
        }

        public bool Disconnect()
        {
            m_wait_receive = false;
            m_wait_error = false;
            // Skipping Join on the current thread avoids a thread waiting on itself when a handler
            // running on a wait thread calls Disconnect.
            if (m_wait_response_thread != null && m_wait_response_thread != Thread.CurrentThread)
                m_wait_response_thread.Join();
            if (m_wait_error_thread != null && m_wait_error_thread != Thread.CurrentThread)
                m_wait_error_thread.Join();
            // The handle is closed after the other threads are joined, so they have stopped using
            // it first.
            if (m_usb != IntPtr.Zero)
            {
                SkanItUSBClose(m_usb);
                m_usb = IntPtr.Zero;
            }
            return true;
        }

        public bool Reset()
        {
            return false;
        }

        public bool Abort()
        {
            SkanItUSBAbort(m_usb);
            return true;
        }

        /// <summary>
        /// Ignores the string argument and keeps the current IDs; it only returns this object for
        /// event subscription.
        /// </summary>
        public IPortEvents SetConnectionParameters(string sConnectionParameters)
        {
            return this;
        }

        /// <summary>
        /// Values take effect on the next Connect; an open connection keeps its handle until then.
        /// </summary>
        public IPortEvents SetConnectionParameters(Int16 VendorID, Int16 ProductID, string SerialNumber)
        {
            m_vendor_id = VendorID;
            m_product_id = ProductID;
            m_serial_number = SerialNumber;
            return this;
        }
    }
}
