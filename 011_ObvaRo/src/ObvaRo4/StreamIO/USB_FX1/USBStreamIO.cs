/*
 * Exposes a USB device as a message stream. Open opens the driver, subscribes to its asynchronous
 * data-in event and starts a bulk read on EP2 IN. Each completed read is raised as DataRead and,
 * if it succeeded and the connection is still open, the next read is queued, so reads chain until
 * Close or a read error. Open, Close and the re-arming step all lock the driver, so Close cannot
 * interleave with queuing a new read.
 */
using System;
using System.Threading;
using ObvaRo.USB;
using ObvaRo.USB.Driver;
using ObvaRo.StreamIO;

namespace ObvaRo.ObvaRo4.StreamIO.USB_FX1
{
    public class USBStreamIO : RRFirmwareDevice, IStreamIO
    {
        private const int VR_RESET_XS1 = 0xD8;        // (216 (dec): reset XMega.)

        internal const int DATA_TO_XS1 = 0x30;                          // Forward this out EP6 as is

        protected const String ConnNotOpenMsg = "USB driver to device not open - please use Open() first.";

        protected ConnectionState connState = ConnectionState.CLOSED;

        protected Pipes AsyncDataInPipe = Pipes.EP2_IN;

        public event EventHandler DataRead;

        internal USBStreamIO(String devName)
            : base(devName)
        {
        }

        /// <summary>
        /// Ignores events that carry no DataReadEventArgs. Listeners are notified before the
        /// failure check, so they also see a read that failed.
        /// </summary>
        private void USBAsyncDataIn(Object sender, EventArgs e)
        {
            DataReadEventArgs drea = e as DataReadEventArgs;
            if (drea == null)
            {
                return;
            }
            OnDataRead(drea);
            if (drea.ReadException != null)
            {
                return;             // If there was an error then don't try and read again.
            }

            lock (driver)
            {
                if (connState == ConnectionState.OPEN)
                {
                    driver.BulkInAsync((int)AsyncDataInPipe);
                }
            }
        }

        /// <summary>
        /// Calling Open when already open does nothing, so the handler is never subscribed twice.
        /// </summary>
        public void Open()
        {
            lock (driver)
            {
                if (connState == ConnectionState.CLOSED)
                {
                    driver.ContainerManagedOpen();
                    connState = ConnectionState.OPEN;

                    driver.AsyncDataIn += new EventHandler(USBAsyncDataIn);
                    driver.BulkInAsync((int)AsyncDataInPipe);
                }
            }
        }

        public void Close()
        {
            lock (driver)
            {
                if (connState == ConnectionState.OPEN)
                {
                    // Aborts the pending read and waits briefly before unsubscribing and closing
                    // the driver. Removing a freshly built delegate works because delegates
                    // compare by target and method.
                    driver.AbortPipe((int)Pipes.EP2_IN);
                    Thread.Sleep(50);

                    driver.AsyncDataIn -= new EventHandler(USBAsyncDataIn);
                    driver.ContainerManagedClose();
                    connState = ConnectionState.CLOSED;
                }
            }
        }

        /// <summary>
        /// The state check takes no lock. Data is sent as a bulk transfer tagged DATA_TO_XS1.
        /// </summary>
        public void SendMsg(byte[] msg)
        {
            if (connState != ConnectionState.OPEN)
                throw new ObvaRoException(ConnNotOpenMsg);

            BulkOut(msg, USBStreamIO.DATA_TO_XS1);
        }

        public String IOPortName
        {
            get
            {
                // A USB stream has no port name, so this property always throws.
                throw new NotSupportedException();
            }
        }
        
        public ConnectionState ConnState
        {
            get
            {
                return connState;
            }
        }

        public void OnDataRead(DataReadEventArgs drea)
        {
            if (DataRead != null)
            {
                DataRead(this, drea);
            }
        }
        public String ConnectionDescription
        {
            get
            {
                return String.Format("[USB: {0}]", driver.GetDeviceName());
            }
        }

        /// <summary>
        /// Holds the endpoint 0 mutex for the whole request and the 500 ms settle time. Any driver
        /// failure is rethrown as VendorRequestFailedException, and the mutex is released in every
        /// case.
        /// </summary>
        internal void ResetXS1()
        {
            endPoint0.WaitOne();
            try
            {
                driver.VendorRequestIn(VR_RESET_XS1, 0, 0, 1);
                Thread.Sleep(500);
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error sending vendor request (VR_RESET_XS1): " + e.Message, e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
        }
    }
}
