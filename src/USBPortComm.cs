using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Runtime;

namespace PosPrinterSO
{
    /// <summary>
    /// Wraps one USB printer device handle. Every public open, send, receive and close call takes
    /// lockThis, so only one runs at a time. Methods return 0 on success and a negative code on
    /// failure.
    /// </summary>
    public class USBPortComm
    {

        

        /**
         * Method        :  AsyncFlag
         * Description   :  To get the Asynchronous Flag.
         * Parameter     :  Flag
         * Return Value  :  NA 
         */
        public virtual bool AsyncFlag
        {
            // asyncFlag selects which I/O path the send and receive methods use. OpenPrinter sets
            // it to match the mode the handle was opened in, so changing it afterwards makes the
            // path disagree with the handle.
            get { return this.asyncFlag; }
            set { this.asyncFlag = value; }
        }
        private StreamWriter sw;
        private IntPtr handlePrinter = IntPtr.Zero;
        private int portStatus;
        private bool usbasynchronous;
        private bool asyncFlag;
        private bool lastWriteOk;
        private bool printerOpened;

        private Object lockThis = new Object();

        #region Property

        /// <summary>
        /// Retries is the number of attempts for overlapped byte writes and all overlapped reads.
        /// </summary>
        private int retries = 3;
        /**
         * Method        :  Retries 
         * Description   :  To get/set no of retries attempted to printer
         * Parameter     :  Retries value
         * Return Value  :  NA 
         */
        public virtual int Retries
        {
            get {return retries;}
            set {retries = value;}
        }

        /// <summary>
        /// TimeOut is in milliseconds. It bounds each wait on the overlapped path only.
        /// </summary>
        private int timeOut = 256;
        /**
         * Method        :  TimeOut
         * Description   :  To get/set Timeout for communication
         * Parameter     :  Timeout value
         * Return Value  :  NA 
         */
        public virtual int TimeOut
        {
            set{ timeOut = value; }
            get{ return timeOut; }
        }

        #endregion

        #region Methods

        private string logFile = @"c:\usblog.txt" ;
        private string usbdevicePath=string.Empty;

        public USBPortComm()
        {

        }
        
        /**
         * Method        :  OpenPrinter 
         * Description   :  To open the printer (connect to printer)
         * Parameter     :  devicePath   : device path of the printer
         *                  asynchronous : open the device for overlapped IO
         * Return Value  :  Success : 0; 
         *                  Error   : -1; Invalid printer handle value OR CreateFile returned invalid value
         *                            -2; Printer already open
         *                            
         * Updation      : 12-Mar-2008 Added overlapped IO As printer drivers are build to handle overlapped IO
         */
        public int OpenPrinter(string devicePath, bool asynchronous)
        {
                                   
            lock (lockThis)
            {
                // A second open while a handle is held returns -2 and keeps the existing handle,
                // path and mode.
                if(printerOpened)
                {
                    return (int)POSPrinterException.E_ALREADYOPEN;
                }
                usbdevicePath = devicePath;
                usbasynchronous = asynchronous;
                try
                {


                    // The mode chosen here must match asyncFlag. The send and receive methods pick
                    // blocking or overlapped calls from asyncFlag alone.
                    if (!asynchronous)
                    {
                        asyncFlag = false;
                        //open the printer. Not setting the overlapped flag for Printer Access
                        handlePrinter = NativeMethods.CreateFile(
                                                    devicePath, NativeMethods.GENERIC_WRITE | NativeMethods.GENERIC_READ,
                                                    NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE,
                                                    IntPtr.Zero, NativeMethods.OPEN_EXISTING, 0, IntPtr.Zero);

                        NativeMethods.COMMTIMEOUTS timeouts = new NativeMethods.COMMTIMEOUTS();
                        // Both multiplier fields stay 0, so each read or write may take 3000 ms in
                        // total regardless of length. For example, a 10-byte or a 1000-byte write
                        // gets the same 3000 ms. TimeOut does not affect this blocking path.
                        timeouts.ReadTotalTimeoutConstant = 3000;
                        timeouts.WriteTotalTimeoutConstant = 3000;

                        //Sets the time-out parameters for all read and write operations on a specified communications device.
                        NativeMethods.SetCommTimeouts(handlePrinter, ref timeouts);

                    }
                    else
                    {
                        // An overlapped handle needs an OVERLAPPED carrying an event on every
                        // ReadFile and WriteFile. The asyncFlag branches in the other methods
                        // provide one.
                        asyncFlag = true;
                        handlePrinter = NativeMethods.CreateFile(
                                                    devicePath, NativeMethods.GENERIC_WRITE | NativeMethods.GENERIC_READ,
                                                    NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE,
                                                    IntPtr.Zero, NativeMethods.OPEN_EXISTING, NativeMethods.FILE_FLAG_OVERLAPPED, IntPtr.Zero);

                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception Occurred while CreateFile function" + e.Message);
                    return (int)POSPrinterException.E_FAILURE;    // Invalid Handle
                }

                //CreateFile failed
                if (handlePrinter.ToInt32() == NativeMethods.INVALID_HANDLE_VALUE)
                {
                    Console.WriteLine("OpenPrinter is failed returing Invalid Handle Value");
                    return (int)POSPrinterException.E_FAILURE;    // Invalid Handle
                }

                //get the status of the device handle.
                GetStatus();

                // This is set only after a valid handle was obtained, so every other method
                // refuses to run until then.
                printerOpened = true;
                
            }
            return (int)POSPrinterException.E_SUCCESS;       //success
        }
        /**
         * Method        :  SendDataToPrinter 
         * Description   :  To Send Data to printer
         * Parameter     :  printerData : data to send
         * Return Value  :  Success : 0; 
         *                  Error   : -1; Printer not opened
         *                            -3; Error in Writing to the printer
         */

        public int SendDataToPrinter(string printerData)
        {
            int numBytesWritten;

            lock (lockThis)
            {
                if (!printerOpened)
                {
                    return (int)POSPrinterException.E_FAILURE;
                }
                char[] buf = printerData.ToCharArray(0, printerData.Length);

                // The handle was opened without the overlapped flag, so the zeroed OVERLAPPED with
                // no event lets WriteFile complete synchronously. An exception here is only
                // logged, and the method still returns 0.
                if (!asyncFlag)
                {
                    try
                    {
                        NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();
                        if (!NativeMethods.WriteFile(handlePrinter, buf, buf.Length, out numBytesWritten, ref overlap))
                        {
                            GetStatus();
                            return -3;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception Occurred while USBCOM SendDataToPrinter Asynchronous = false" + e.Message);
                    }
                }
                else
                {
                    // The chars go out one byte each, as the blocking write sends them, from a
                    // buffer that stays pinned, with the OVERLAPPED and its one event, until the
                    // write has ended. The event is auto-reset and starts unsignalled.
                    byte[] bytes = new byte[buf.Length];
                    for (int index = 0; index < buf.Length; index++)
                        bytes[index] = (byte)buf[index];
                    GCHandle pinnedBuffer = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();
                    overlap.hEvent = NativeMethods.CreateEvent(IntPtr.Zero, false, false, "");
                    bool pending = false;
                    try
                    {
                        // This path makes three attempts no matter what Retries is set to.
                        for (int i = 0; i < 3; i++)
                        {
                            // GetOverlappedResult is called with bWait false, so it only reports
                            // the state reached after the timed wait.
                            int num_bytes_written = 0;
                            if (!pending)
                                NativeMethods.WriteFile(handlePrinter, bytes, bytes.Length, out num_bytes_written, ref overlap);
                            // Waits at most timeOut milliseconds (256 by default) for this
                            // attempt.
                            NativeMethods.WaitForSingleObject(overlap.hEvent, timeOut);
                            int bytes_written=0;

                            if (!NativeMethods.GetOverlappedResult(handlePrinter, ref overlap, out bytes_written, false))
                            {
                                uint error = Convert.ToUInt32(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                                pending = error == NativeMethods.ERROR_IO_PENDING || error == NativeMethods.ERROR_IO_INCOMPLETE;
                                switch (error)
                                {
                                    // If the write is still pending after the wait, the next pass
                                    // waits for the same write again.
                                    case NativeMethods.ERROR_IO_PENDING:
                                    case NativeMethods.ERROR_IO_INCOMPLETE:
                                        continue;
                                    // Setting i to 3 and continuing ends this three-pass loop, so
                                    // the method returns 0.
                                    case 38:    // ERROR_HANDLE_EOF
                                        i = 3;
                                        continue;
                                    default:
                                        GetStatus();
                                        return -3;
                                }
                            }
                            pending = false;
                            i = 3;
                        }
                        // Still pending after the last pass: cancelled, and waited for, as a write
                        // error.
                        if (pending)
                        {
                            NativeMethods.CancelIo(handlePrinter);
                            NativeMethods.GetOverlappedResult(handlePrinter, ref overlap, out numBytesWritten, true);
                            return -3;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception Occurred while USBCOM SendDataToPrinter Asynchronous = true" + e.Message);
                        return -3;
                    }
                    finally
                    {
                        pinnedBuffer.Free();
                        NativeMethods.CloseHandle(overlap.hEvent);
                    }
                }
            }

            return (int)POSPrinterException.E_SUCCESS;
        }

        public int SendByteDataToPrinter(byte[] printData)
        {
            int numBytesWritten;
            lock (lockThis)
            {
                if (!printerOpened)
                {
                    return (int)POSPrinterException.E_FAILURE;
                }

                if (!asyncFlag)
                {

                    try
                    {
                        
                        // lastWriteOk is true only after a successful blocking byte write. When it is
                        // false (the first call, or the call after a failure), the handle held is
                        // closed, the device is opened again from the path and mode stored by
                        // OpenPrinter, and handlePrinter is replaced before writing.
                        if (!lastWriteOk)
                        {
                            NativeMethods.CloseHandle(handlePrinter);
                            if (!usbasynchronous)
                            {
                                asyncFlag = false;
                                handlePrinter = NativeMethods.CreateFile(
                                                            usbdevicePath, NativeMethods.GENERIC_WRITE | NativeMethods.GENERIC_READ,
                                                            NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE,
                                                            IntPtr.Zero, NativeMethods.OPEN_EXISTING, 0, IntPtr.Zero);

                                // These are the same 3000 ms totals that OpenPrinter sets for a
                                // blocking handle.
                                NativeMethods.COMMTIMEOUTS timeouts = new NativeMethods.COMMTIMEOUTS();
                                timeouts.ReadTotalTimeoutConstant = 3000;
                                timeouts.WriteTotalTimeoutConstant = 3000;

                                //Sets the time-out parameters for all read and write operations on a specified communications device.
                                NativeMethods.SetCommTimeouts(handlePrinter, ref timeouts);

                            }
                            else
                            {
                                asyncFlag = true;
                                handlePrinter = NativeMethods.CreateFile(
                                                            usbdevicePath, NativeMethods.GENERIC_WRITE | NativeMethods.GENERIC_READ,
                                                            NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE,
                                                            IntPtr.Zero, NativeMethods.OPEN_EXISTING, NativeMethods.FILE_FLAG_OVERLAPPED, IntPtr.Zero);

                            }
                        }
                        NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();
                        if (!NativeMethods.WriteFile(handlePrinter, printData, printData.Length, out numBytesWritten, ref overlap))
                        {
                            // Clearing lastWriteOk makes the next call open the device again before it
                            // writes.
                            lastWriteOk = false;
                            GetStatus();
                            return -3;
                        }
                        // While lastWriteOk stays true, later calls reuse the current handle.
                        lastWriteOk = true;
                    }
                    catch (Exception e)
                    {

                        Console.WriteLine(e.ToString());
                    }
                }
                else
                {
                    // Same pinning, event and pending rules as SendDataToPrinter.
                    GCHandle pinnedBuffer = GCHandle.Alloc(printData, GCHandleType.Pinned);
                    NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();
                    overlap.hEvent = NativeMethods.CreateEvent(IntPtr.Zero, false, false, "");
                    bool pending = false;
                    try
                    {
                        // This path uses Retries as the number of attempts.
                        for (int i = 0; i < retries; i++)
                        {
                            int num_bytes_written = 0;
                            if (!pending)
                                NativeMethods.WriteFile(handlePrinter, printData, printData.Length, out num_bytes_written, ref overlap);
                            NativeMethods.WaitForSingleObject(overlap.hEvent, timeOut);
                            int bytes_written=0;

                            if (!NativeMethods.GetOverlappedResult(handlePrinter, ref overlap, out bytes_written, false))
                            {
                                uint error = Convert.ToUInt32(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                                pending = error == NativeMethods.ERROR_IO_PENDING || error == NativeMethods.ERROR_IO_INCOMPLETE;
                                switch (error)
                                {
                                    case NativeMethods.ERROR_IO_PENDING:
                                    case NativeMethods.ERROR_IO_INCOMPLETE:
                                        continue;
                                    case 38:    // ERROR_HANDLE_EOF
                                        i = retries;
                                        continue;
                                    default:
                                        GetStatus();
                                        return -3;
                                }
                            }
                            pending = false;
                            i = retries;
                        }
                        if (pending)
                        {
                            NativeMethods.CancelIo(handlePrinter);
                            NativeMethods.GetOverlappedResult(handlePrinter, ref overlap, out numBytesWritten, true);
                            return -3;
                        }

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception Occurred while USBCOM SendDataToPrinter Asynchronous = true" + e.ToString());
                        return -3;
                    }
                    finally
                    {
                        pinnedBuffer.Free();
                        NativeMethods.CloseHandle(overlap.hEvent);
                    }
                }
            }

            return (int)POSPrinterException.E_SUCCESS;
        }

        /**
         * Method        :  RecvDataFromPrinter 
         * Description   :  To fetch Data from printer
         * Parameter     :  printerData : receives the data read
         * Return Value  :  Success : 0; 
         *                  Error   : -1; Printer not opened
         *                            -4; Error in Reading from the printer
         */
        public int RecvDataFromPrinter(ref string printerData)
        {

            lock (lockThis)
            {
                if (!printerOpened)
                {
                    return (int)POSPrinterException.E_FAILURE;
                }

                if (!asyncFlag)
                {
                    try
                    {
                        // A reply longer than 1024 bytes needs more than one call to read.
                        int _PRINTER_BUFFER_SIZE = 1024;

                        Int32 bytes_read;

                        NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();

                        byte[] buf = new byte[_PRINTER_BUFFER_SIZE];

                        if (!NativeMethods.ReadFile(handlePrinter, buf, _PRINTER_BUFFER_SIZE, out bytes_read, ref overlap))
                        {
                            Console.WriteLine("Read failed");
                            GetStatus();
                            return -4;
                        }
                        // ASCII decoding turns every byte above 0x7F into '?'.
                        printerData = System.Text.Encoding.ASCII.GetString(buf, 0, bytes_read);
                        
                        // A zero-byte read counts as failure (-4), but printerData has already
                        // been set to an empty string.
                        if (bytes_read == 0)
                        {
                            Console.WriteLine("Read failed = 0");
                            return -4;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception Occurred while USBCOM RecvDataFromPrinter Asynchronous = false" + e.Message);
                        return -4;
                    }
                }
                else
                {
                    // One pinned buffer, one OVERLAPPED and one event for the whole call, kept
                    // until the read has ended: a pending read is waited for again, not issued anew.
                    byte[] buff = new byte[1024];
                    int bytes_read;
                    GCHandle pinnedBuffer = GCHandle.Alloc(buff, GCHandleType.Pinned);
                    NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();
                    overlap.hEvent = NativeMethods.CreateEvent(IntPtr.Zero, false, false, "");
                    bool pending = false, received = false;
                    try
                    {
                        for (int i = 0; i < retries; i++)
                        {
                            if (!pending)
                                NativeMethods.ReadFile(handlePrinter, buff, buff.Length, out bytes_read, ref overlap);
                            NativeMethods.WaitForSingleObject(overlap.hEvent, timeOut);
                            int bytesTransferred=0;
                       

                            if (!NativeMethods.GetOverlappedResult(handlePrinter, ref overlap, out bytesTransferred, false))
                            {
                                uint error = Convert.ToUInt32(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                                pending = error == NativeMethods.ERROR_IO_PENDING || error == NativeMethods.ERROR_IO_INCOMPLETE;
                                
                                switch (error)
                                {
                                    case NativeMethods.ERROR_IO_PENDING:
                                    case NativeMethods.ERROR_IO_INCOMPLETE:
                                        continue;
                                    case 38:    // ERROR_HANDLE_EOF
                                        i = retries;
                                        continue;
                                    default:
                                        GetStatus();
                                        // Unlike the send loops, an unexpected error here does not
                                        // abort. It queries the status and reads again. If every
                                        // attempt fails, the method returns -4 and printerData
                                        // keeps its previous value.
                                        continue;
                                }
                            }
                            // Only the bytes transferred are decoded.
                            printerData = System.Text.Encoding.ASCII.GetString(buff, 0, bytesTransferred);
                            pending = false;
                            received = true;
                            i = retries;
                        }
                        // Still pending after the last attempt: cancelled, and waited for.
                        if (pending)
                        {
                            NativeMethods.CancelIo(handlePrinter);
                            NativeMethods.GetOverlappedResult(handlePrinter, ref overlap, out bytes_read, true);
                        }
                        if (!received)
                            return -4;
                    }
                    catch (Exception e)
                    {
                            Console.WriteLine("Exception Occurred while USBCOM RecvDataFromPrinter Asynchronous = true" + e.Message);

                        return -4;
                    }
                    finally
                    {
                        pinnedBuffer.Free();
                        NativeMethods.CloseHandle(overlap.hEvent);
                    }
                }
            }
            return (int)POSPrinterException.E_SUCCESS;
        }
        public int RecvByteDataFromPrinter(ref byte[] byteArray)
        {
            lock (lockThis)
            {
                if (!printerOpened)
                {
                    return (int)POSPrinterException.E_FAILURE;
                }

                if (!asyncFlag)
                {
                    try
                    {
                        int _PRINTER_BUFFER_SIZE = 1024;

                        Int32 bytes_read;

                        NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();

                        byte[] buf = new byte[_PRINTER_BUFFER_SIZE];

                        bool readOk = NativeMethods.ReadFile(handlePrinter, buf, _PRINTER_BUFFER_SIZE, out bytes_read, ref overlap);
                        // A failed read triggers a status query and returns -4, leaving byteArray.
                        // Otherwise byteArray gets the full 1024-byte buffer, and the caller is
                        // not told how many bytes arrived.
                        if (!readOk)
                        {
                            GetStatus();
                            return -4;
                        }
                        byteArray = buf;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception Occurred while USBCOM RecvDataFromPrinter Asynchronous = false"+e.ToString());
                        return -4;
                    }
                }
                else
                {
                    // Same buffer, event and pending rules as RecvDataFromPrinter.
                    byte[] buff = new byte[1024];
                    int bytes_read;
                    GCHandle pinnedBuffer = GCHandle.Alloc(buff, GCHandleType.Pinned);
                    NativeMethods.OVERLAPPED overlap = new NativeMethods.OVERLAPPED();
                    overlap.hEvent = NativeMethods.CreateEvent(IntPtr.Zero, false, false, "");
                    bool pending = false, received = false;
                    try
                    {
                        for (int i = 0; i < retries; i++)
                        {
                            if (!pending)
                                NativeMethods.ReadFile(handlePrinter, buff, buff.Length, out bytes_read, ref overlap);
                            NativeMethods.WaitForSingleObject(overlap.hEvent, timeOut);
                            int bytesTransferred = 0;


                            if (!NativeMethods.GetOverlappedResult(handlePrinter, ref overlap, out bytesTransferred, false))
                            {
                                uint error = Convert.ToUInt32(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                                pending = error == NativeMethods.ERROR_IO_PENDING || error == NativeMethods.ERROR_IO_INCOMPLETE;

                                switch (error)
                                {
                                    case NativeMethods.ERROR_IO_PENDING:
                                    case NativeMethods.ERROR_IO_INCOMPLETE:
                                        continue;
                                    case 38:    // ERROR_HANDLE_EOF
                                        i = retries;
                                        continue;
                                    default:
                                        GetStatus();
                                        continue;
                                }
                            }
                            byteArray = buff;
                            pending = false;
                            received = true;
                            i = retries;
                        }
                        if (pending)
                        {
                            NativeMethods.CancelIo(handlePrinter);
                            NativeMethods.GetOverlappedResult(handlePrinter, ref overlap, out bytes_read, true);
                        }
                        if (!received)
                            return -4;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception Occurred while USBCOM RecvDataFromPrinter Asynchronous = true"+e.ToString());
                        return -4;
                    }
                    finally
                    {
                        pinnedBuffer.Free();
                        NativeMethods.CloseHandle(overlap.hEvent);
                    }
                }
            }
            return (int)POSPrinterException.E_SUCCESS;
        }
        /**
         * Method        :  ClosePrinter 
         * Description   :  To close the printer (disconnect from the printer)
         * Parameter     :  -
         * Return Value  :  Success : 0; 
         *                  Error   : -1; Printer not opened
         *                            -5; Error occurred while closing the Handle
         */
        public int ClosePrinter()
        {
            lock (lockThis)
            {
                if (!printerOpened)
                {
                    return (int)POSPrinterException.E_FAILURE;
                }
                try
                {
                    // Only an exception yields -5. The return value of CloseHandle is not checked,
                    // so the printer is marked closed either way.
                    NativeMethods.CloseHandle(handlePrinter);
                }
                catch (Exception e)
                {
                    Console.Write("\n Error in Closing the printer " + e.Message);
                    return -5;
                }
                // After this, OpenPrinter can be called again for the same or another path.
                printerOpened = false;
            }
            return (int)POSPrinterException.E_SUCCESS;
        }

        /**
         * Method        :  WriteLog 
         * Description   :  To log the data
         * Parameter     :  errorText : log string
         *                  
         */
        private void WriteLog(string errorText)
        {

            // Appends a timestamp, the text and a separator line to logFile. Any failure is
            // swallowed, and the finally block always closes and clears sw.
            try
            {
                //Write errorText to logfile
                sw = new StreamWriter(logFile,true);
                sw.WriteLine(System.DateTime.Now.ToString());
                sw.WriteLine(errorText);
                sw.WriteLine("--------");
                
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
                sw = null;
            }
        }

        /// <summary>
        /// Queries the port status with DeviceIoControl. It returns the first status byte (0 to
        /// 255), or -1 if the call fails. portStatus is updated only on success.
        /// </summary>
        private int GetStatus()
        {
            const int STATUS_SIZE = 1024;
            const int BYTES_RETURNED_SIZE = 1024;

            int bytesTransferred;

            IntPtr buff = default(IntPtr);
            byte[] sdata = new byte[STATUS_SIZE];

            // The buffer is unmanaged memory, so both the failure return and the success path free
            // it.
            buff = System.Runtime.InteropServices.Marshal.AllocHGlobal(BYTES_RETURNED_SIZE);

            // Query the port status of the USB printer (IOCTL_USBPRINT_GET_LPT_STATUS)
            if (!(NativeMethods.DeviceIoControl(handlePrinter, 0x220030, IntPtr.Zero, 0, buff, STATUS_SIZE, out bytesTransferred, IntPtr.Zero)))
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buff);
                return -1;
            }

            // All 1024 bytes are copied regardless of bytesTransferred. Only byte 0 is used.
            Marshal.Copy(buff, sdata, 0, (int)sdata.Length);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buff);

            // The byte is widened to int, so it can never collide with the -1 failure value.
            portStatus = sdata[0];
            return portStatus;
        }
        #endregion


    }
}
