/*
 * Hides its form, shows a tray icon and runs two threads that share the static fields below. The
 * network thread accepts TCP clients on loopback port 4533 and treats each read as one message. It
 * splits off any binary payload after the first "^^", passes the text to
 * MsgCodec.ClientCommand.Parser with the nested ClientCommandParser, and writes back the response
 * text followed by any returned bytes. While a connection is idle it also sends an OnComplete
 * event whenever onCompleteEvent is set. The worker thread drains a synchronized queue of
 * SysTrayIcon states and swaps the tray icon, holding result states for several poll cycles.
 * Closing from the tray menu clears m_running and joins both threads.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using NSMsgCodec;
using System.Collections;

namespace FPReaderSystemTray
{
    /// <summary>
    /// Main application which has runs as an invisible sys tray icon, with a single context menu to Close the application window.
    /// The sys tray icon will respond to client fingerprint reader commands.
    /// </summary>
    public partial class FPReaderWorker : Form
    {
        // Sys tray icon and context menu.
        public static NotifyIcon trayIcon = null;
        /// <summary>
        /// Holds the single "Close window" item, which is wired to OnClose and is the only menu
        /// route to ending the program.
        /// </summary>
        private ContextMenu trayMenu;

        // Exit status of the worker thread,...
        private static bool m_running = true;
        /// <summary>
        /// Sleep between loop passes in both threads, and also the time unit for the icon hold
        /// counts in RunWorker: with 60 ms a scan result is held (300 + 60) / 60 = 6 passes and a
        /// verification result (1000 + 60) / 60 = 17 passes.
        /// </summary>
        private static int m_pollDelayMs = 60;
        /// <summary>
        /// WriteLog prints only messages whose level is at or below this value; at 3, both the
        /// level 2 and level 3 messages in this class are printed.
        /// </summary>
        public static int m_writeLogDebugLevel = 3;
        /// <summary>
        /// Incremented by the network thread each time a pending connection is seen; clients can
        /// read it, or overwrite it (for example reset it to 0), through GetInteger and SetInteger.
        /// </summary>
        public static int connectionCount { get; set; }
        /// <summary>
        /// Counts received bytes, not characters: RunNetwork adds the raw byte count of each read.
        /// </summary>
        public static int rxChars { get; set; }
        /// <summary>
        /// Counts bytes written, including appended byte-array payloads and unsolicited event
        /// messages.
        /// </summary>
        public static int txChars { get; set; }
        /// <summary>
        /// This and the two counters below are each incremented in the matching catch block of
        /// RunNetwork, which also ends that connection.
        /// </summary>
        public static int argNullExceptions { get; set; }
        public static int socketExceptions { get; set; }
        public static int ioExceptions { get; set; }
        /// <summary>
        /// Cleared in the constructor and reported to clients as 1 or 0 by GetInteger.
        /// </summary>
        public static bool isFingerprintReaderAvailable { get; set; }
        /// <summary>
        /// When the network thread finds this set during an idle poll of an open connection, it
        /// clears it, sends an OnComplete event and queues the Scan icon; with no client connected
        /// the flag simply stays set until the next connection idles.
        /// </summary>
        public static bool onCompleteEvent = false;

        /// <summary>
        /// Returned as-is for a JPEG byte-array request, so a null here gives the client a length
        /// of 0; cleared whenever an enrollment or verification scan is started.
        /// </summary>
        public static byte[] fingerprintImage = null;
        /// <summary>
        /// Serialized for a Template byte-array request; cleared when an enrollment starts so a
        /// previous template is not returned during a new enrollment.
        /// </summary>
        public static DPFP.Template Template = null;
        /// <summary>
        /// Serialized for a Features byte-array request; cleared when a verification starts.
        /// </summary>
        public static DPFP.FeatureSet Features = null;
        /// <summary>
        /// Reported to clients by GetInteger for FingerprintsNeeded.
        /// </summary>
        public static int featuresNeeded { get; set; }

        /// <summary>
        /// Both EnrollmentScan and VerificationScan stop this and FPVerifier before starting at
        /// most one new session, so after either command at most one of the two is running.
        /// </summary>
        private static FingerprintReader.FPEnrollment FPEnroller = null;
        private static FingerprintReader.FPVerification FPVerifier = null;

        // Background thread which handles client commands.
        private System.Threading.Thread networkThread = new System.Threading.Thread(RunNetwork);
        /// <summary>
        /// Like networkThread, this is a foreground thread by default, so the process keeps running
        /// until m_running is cleared and both loops return.
        /// </summary>
        private System.Threading.Thread workerThread = new System.Threading.Thread(RunWorker);

        /// <summary>
        /// Pairs a Queue with its synchronized wrapper so the network thread and the SetInteger
        /// handler can enqueue icon states while RunWorker dequeues them; currentState records the
        /// state last taken off the queue.
        /// </summary>
        public struct SysTrayIconQueue
        {
            /// <summary>
            /// Underlying storage; all reads and writes go through iconState.
            /// </summary>
            private Queue _iconState;
            /// <summary>
            /// The locking wrapper returned by Queue.Synchronized, shared by every thread that
            /// touches the icon state.
            /// </summary>
            public Queue iconState;
            /// <summary>
            /// Set only by RunWorker each time it dequeues a state.
            /// </summary>
            public SysTrayIcon currentState;

            /// <summary>
            /// The size is only the initial capacity; the Queue grows if more states are enqueued.
            /// </summary>
            public SysTrayIconQueue(int size)
            {
                _iconState = new Queue(size);
                // Count, Enqueue and Dequeue on the wrapper each take a lock, but RunWorker's
                // Count check followed by Dequeue are two separate calls.
                iconState = Queue.Synchronized(this._iconState);

                // Starts as NotConnected, matching the first state RunWorker enqueues.
                currentState = SysTrayIcon.NotConnected;
            }
        }

        /// <summary>
        /// Must be assigned before the threads start, because RunWorker enqueues into it as soon as
        /// it runs.
        /// </summary>
        public static SysTrayIconQueue SysTray;

        /// <summary>
        /// The constructor to create the context menu and start the application thread.
        /// </summary>
        public FPReaderWorker()
        {
            // Create the context menu
            trayMenu = new ContextMenu();
            // OnClose is passed as the click handler for the only menu item.
            trayMenu.MenuItems.Add("Close window", OnClose);

            // Create a tray icon.
            trayIcon = new NotifyIcon();
            // The tray tooltip; no image is set here, since RunWorker sets it when it dequeues the
            // initial NotConnected state.
            trayIcon.Text = "Fingerprint Reader";

            // Add menu to tray icon and show it.
            trayIcon.ContextMenu = trayMenu;
            // Makes the tray icon appear at once, even though the form itself is hidden in OnLoad.
            trayIcon.Visible = true;

            // Builds the designer controls (the group box and the form icon) after the tray
            // objects exist.
            InitializeComponent();

            // Set the base state.
            onCompleteEvent = false;
            // Both flags are set before the threads start so neither thread sees a value left from
            // an earlier run.
            isFingerprintReaderAvailable = false;

            // Room for five queued states initially; created before the threads start because
            // RunWorker uses it immediately.
            SysTray = new SysTrayIconQueue(5);

            // Finally start threads going.
            networkThread.Start();
            // Starts the icon loop; both threads run until OnClose clears m_running.
            workerThread.Start();

            // A verification session is created at launch, so scanning is active before any client
            // sends VerificationScan.
            FPVerifier = new FingerprintReader.FPVerification();

            // Starts the scanner for that verification session.
            FPVerifier.StartScanner();
        }

        /// <summary>
        /// The network thread for handling TCP connection.
        /// It waits for an incoming connection, receives a command, 
        /// runs the command, sends the response, then waits for the connection to close.
        /// If the connection closes it waits for another connection.
        /// </summary>
        private static void RunNetwork()
        {
            // True between connections; cleared when a client is accepted and set again on a
            // graceful close, a failed peek or one of the caught exceptions, which ends the inner
            // loop.
            bool closeConnection = true;
            TcpListener server;
            // Fixed port that clients must use; nothing here reads it from configuration.
            int port = 4533;
            // One-byte buffer used only for the Peek that detects a closed peer.
            byte[] checkArray;
            TcpClient client = null;
            NetworkStream stream = null;

            // Allocated once and reused for every peek.
            checkArray = new byte[1];

            // Set up the TCP listener.
            server = new TcpListener(IPAddress.Parse("127.0.0.1"), port);

            // Report.
            WriteLog(2, String.Format("Init done on local host 127.0.0.1, port {0}", port));

            // Start listening for clients.
            server.Start();

            // Report.
            WriteLog(2, "TcpListener is running...");

            // Polls Pending and sleeps instead of blocking in AcceptTcpClient, so m_running is
            // rechecked every m_pollDelayMs and shutdown is seen within about one poll interval.
            while (m_running)
            {
                // Something arrived.
                if (server.Pending())
                {
                    // Flag control.
                    closeConnection = false;

                    // Increment the count
                    connectionCount++;
                    // The count is taken when a pending connection is seen, before AcceptTcpClient
                    // runs.
                    WriteLog(2, "Connection # " + connectionCount.ToString());

                    // Only ArgumentNullException, SocketException and IOException are caught here;
                    // each ends this connection and the outer loop goes on waiting for the next
                    // client.
                    try
                    {
                        // Get a connection from the queue.
                        client = server.AcceptTcpClient();

                        // Get the stream.
                        stream = client.GetStream();

                        // Process the connection commands.
                        while (!closeConnection && m_running)
                        {
                            // Create the buffer.
                            byte[] rxBuffer = new byte[MsgCodec.RX_BUFFER_SIZE];
                            // Stays 0 when no "^^" marker is found; otherwise holds the offset of
                            // the first payload byte.
                            int byteArrayIndex = 0;
                            byte[] byteArray = null;
                            int len = 0;
                            int responseLen = 0;
                            string response = "";
                            int read = 0;
                            int write = 0;

                            // Note: Only detects when the client is closed gracefully.
                            if (client.Connected &&
                                client.Client.Poll(0, SelectMode.SelectWrite) &&
                               !client.Client.Poll(0, SelectMode.SelectError) && 
                                client.Client.Poll(0, SelectMode.SelectRead))
                            {
                                // Gets the first 1 byte 'peek', but doesn't remove it, and if 0 perform next steps.
                                try
                                {
                                    // A socket that reports readable but peeks 0 bytes has been
                                    // shut down by the peer; Peek leaves any real data in place
                                    // for stream.Read, and the break skips the rest of this pass
                                    // so the connection is closed below.
                                    if (client.Client.Receive(checkArray, SocketFlags.Peek) == 0)
                                    {
                                        closeConnection = true;
                                        break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failed peek marks the connection closed but does not
                                    // break, so the rest of this pass still runs and the loop
                                    // condition ends the connection afterwards.
                                    closeConnection = true;
                                    WriteLog(2, e);
                                }
                            }

                            // Available bytes
                            if (stream.DataAvailable)
                            {
                                // Read the buffer.
                                read = stream.Read(rxBuffer, 0, rxBuffer.Length);

                                // Break the message if it has a trailer of '^^'.
                                for (int i = 0; i < read - 1; i++)
                                {
                                    // Scans for the first "^^"; stopping at read - 2 keeps i + 1
                                    // inside the data. For a 20-byte read with "^^" at offsets 15
                                    // and 16, byteArrayIndex becomes 17, the text is bytes 0 to 16
                                    // and the payload is the last 3 bytes.
                                    if ((rxBuffer[i] == '^') && (rxBuffer[i + 1] == '^'))
                                    {
                                        // The text passed to the parser keeps the "^^" itself;
                                        // since '^' is a split character, this gives empty
                                        // trailing fields after the last real field.
                                        byteArrayIndex = i + 2;
                                        break;
                                    }
                                }

                                // If no array is found use the entire message.
                                if (byteArrayIndex == 0)
                                {
                                    // With no marker the whole read is decoded as text and no
                                    // payload is passed to the parser.
                                    len = read;
                                    byteArray = null;
                                }
                                else
                                {
                                    // Otherwise extract the array from the message, and handle the message string accordingly.
                                    len = byteArrayIndex;
                                    // The payload is whatever this single Read returned after the
                                    // marker; each Read is handled as one complete message, so
                                    // bytes arriving in a later read are parsed as a new message.
                                    byteArray = new byte[read - byteArrayIndex];
                                    // Copies the payload into its own array so rxBuffer can be
                                    // reused for the response.
                                    Array.Copy(rxBuffer, byteArrayIndex, byteArray, 0, read - byteArrayIndex);
                                }

                                // Increment the receive char count.
                                rxChars = rxChars + read;

                                // Gets the message, and then pass to the numeric layer of the protocol.
                                response = MsgCodec.ConvertToUnicode(rxBuffer, len);

                                // The level check avoids building the log string when level 3
                                // output is off.
                                if (m_writeLogDebugLevel > 2)
                                {
                                    WriteLog(3, "got a command " + response);
                                }

                                // Parser may replace byteArray: it clears it for SET BYTE_ARRAY
                                // and sets it to the handler's bytes for GET BYTE_ARRAY; for any
                                // other command the received payload is left unchanged and is
                                // appended to the response below.
                                response = MsgCodec.ClientCommand.Parser(new ClientCommandParser(), response, ref byteArray);

                                // Write a response.
                                BinaryWriter binWriter = new BinaryWriter(stream);

                                // rxBuffer is reused to hold the UTF-8 bytes of the response text.
                                rxBuffer = MsgCodec.ConvertToASCII(response);

                                // Any payload is sent directly after the response text in one
                                // write, so a GET BYTE_ARRAY reply ends with "^^" followed by the
                                // raw bytes.
                                if (byteArray != null)
                                {
                                    // Remembers where the text ends so the payload is copied right
                                    // after it.
                                    responseLen = rxBuffer.Length;
                                    // Array.Resize allocates a larger array and copies the text
                                    // bytes into it.
                                    Array.Resize(ref rxBuffer, rxBuffer.Length + byteArray.Length);
                                    // Copies the payload in after the text.
                                    Array.Copy(byteArray, 0, rxBuffer, responseLen, byteArray.Length);
                                }

                                // The full length, text plus payload, is both counted and written.
                                write = rxBuffer.Length;
                                txChars = txChars + write;
                                // The whole response goes out in one Write on the network stream.
                                binWriter.Write(rxBuffer, 0, write);

                                // Logs only the text part of the response, not the payload.
                                WriteLog(2, "send a response " + response);
                            }
                            else
                            {
                                // Idle pass: sleeping here keeps the inner loop from spinning
                                // while the client sends nothing.
                                Thread.Sleep(m_pollDelayMs);

                                // Unsolicited events are only checked on idle passes, so a pending
                                // command is always answered before an OnComplete event is sent.
                                if (onCompleteEvent)
                                {
                                    // Cleared before sending so one set of the flag produces one
                                    // event.
                                    onCompleteEvent = false;

                                    // Write a response.
                                    BinaryWriter binWriter = new BinaryWriter(stream);

                                    // Write a ScanComplete event.
                                    rxBuffer = MsgCodec.SignalEvent((int)FingerprintReaderEvent.OnComplete);
                                    // The event message is a SERVICE_COMMAND, which a client
                                    // routes to its ServiceCommand parser rather than treating it
                                    // as a reply.
                                    write = rxBuffer.Length;
                                    txChars = txChars + write;
                                    // Written the same way as a command response.
                                    binWriter.Write(rxBuffer, 0, write);

                                    // Logged at level 2, the same level as command responses.
                                    WriteLog(2, "send a unsolcited event OnComplete");

                                    // Queues the Scan icon after the event is sent; RunWorker
                                    // shows it and then reverts to Connected.
                                    SysTray.iconState.Enqueue(SysTrayIcon.Scan);
                                }
                            }
                        } // while (closeConnection == false && m_running)
                    }
                    catch (ArgumentNullException e)
                    {
                        // Logs the full exception text at level 2.
                        WriteLog(2, String.Format("Argument Null Exception {0}", e));
                        // Ends this connection only; the outer loop keeps listening.
                        closeConnection = true;
                        // Exposed to clients as ArgExceptions.
                        argNullExceptions++;
                    }
                    catch (SocketException e)
                    {
                        // Logs the full exception text at level 2.
                        WriteLog(2, String.Format("Socket Exception {0}", e));
                        // Ends this connection only; the outer loop keeps listening.
                        closeConnection = true;
                        // Exposed to clients as SocketExceptions.
                        socketExceptions++;
                    }
                    catch (System.IO.IOException e)
                    {
                        // Logs the full exception text at level 2.
                        WriteLog(2, String.Format("IO Exception {0}", e));
                        // Ends this connection only; the outer loop keeps listening.
                        closeConnection = true;
                        // Exposed to clients as IoException.
                        ioExceptions++;
                    }

                    // Closes the stream and socket of the finished connection before the outer
                    // loop goes back to polling Pending.
                    if (closeConnection || !m_running)
                    {
                        // Shutdown and end connection
                        stream.Close();
                        // Closes the TcpClient after its stream.
                        client.Close();
                    }
                }

                // Outer poll interval between Pending checks.
                Thread.Sleep(m_pollDelayMs);
            } // while (m_running)

            // Stops listening once m_running is cleared, which frees the port.
            server.Stop();
            
            // Report.
            WriteLog(2, "TcpListener is stopped...");
        }

        private static void RunWorker()
        {
            // Integer division gives the number of passes a result icon is held; with 60 ms this
            // is 6. Adding m_pollDelayMs first rounds the count up by one pass.
            int showScanResults = ((300 + m_pollDelayMs) / m_pollDelayMs);
            // With 60 ms this is 1060 / 60 = 17 passes, about one second.
            int showTemplateResults = ((1000 + m_pollDelayMs) / m_pollDelayMs);
            // While positive, the queue is not read and the current icon stays in place; each pass
            // decrements it by one.
            int showResults = 0;

            // Queued first so the tray icon gets an image on the first pass.
            SysTray.iconState.Enqueue(SysTrayIcon.NotConnected);

            while (m_running)
            {
                // Runs when a state is waiting or a hold is still counting down.
                if ((SysTray.iconState.Count > 0) || (showResults > 0))
                {
                    // Dequeues only when no hold is active, which is what delays a queued
                    // Connected until a result icon has been shown long enough.
                    if (showResults == 0)
                    {
                        // The queue holds only SysTrayIcon values, so the cast does not fail for
                        // states enqueued by this class.
                        SysTrayIcon s = (SysTrayIcon)SysTray.iconState.Dequeue();
                        // Records the state as current before the icon is swapped.
                        SysTray.currentState = s;
                        // Kept so the replaced icon can be disposed after the swap.
                        System.Drawing.Icon previousIcon = trayIcon.Icon;

                        // Result states enqueue Connected behind themselves and set a hold. For
                        // example, after Scan with 60 ms, six passes decrement showResults to 0
                        // and the seventh dequeues Connected.
                        switch (s)
                        {
                            case SysTrayIcon.NotConnected:
                                // Each state builds a new 16 by 16 Icon from resources; the one it
                                // replaces is disposed below.
                                trayIcon.Icon = new System.Drawing.Icon(Properties.Resources.FPReaderIconNotConnected, 16, 16);
                                break;
                            case SysTrayIcon.Connected:
                                // Connected is steady: it sets no hold and queues nothing after
                                // itself.
                                trayIcon.Icon = new System.Drawing.Icon(Properties.Resources.FPReaderIconConnected, 16, 16);
                                break;
                            case SysTrayIcon.Scan:
                                // Scan is held for the short count.
                                trayIcon.Icon = new System.Drawing.Icon(Properties.Resources.FPReaderIconScan, 16, 16);
                                SysTray.iconState.Enqueue(SysTrayIcon.Connected);
                                showResults = showScanResults;
                                break;
                            case SysTrayIcon.NotVerified:
                                // A failed verification is held for the long count.
                                trayIcon.Icon = new System.Drawing.Icon(Properties.Resources.FPReaderIconNotVerified, 16, 16);
                                SysTray.iconState.Enqueue(SysTrayIcon.Connected);
                                showResults = showTemplateResults;
                                break;
                            case SysTrayIcon.Verified:
                                // A successful verification is held for the long count.
                                trayIcon.Icon = new System.Drawing.Icon(Properties.Resources.FPReaderIconVerified, 16, 16);
                                SysTray.iconState.Enqueue(SysTrayIcon.Connected);
                                showResults = showTemplateResults;
                                break;
                            case SysTrayIcon.Removed:
                                // Removed is held for the short count.
                                trayIcon.Icon = new System.Drawing.Icon(Properties.Resources.FPReaderIconRemoved, 16, 16);
                                SysTray.iconState.Enqueue(SysTrayIcon.Connected);
                                showResults = showScanResults;
                                break;
                            case SysTrayIcon.Touched:
                                // Touched is held for the short count.
                                trayIcon.Icon = new System.Drawing.Icon( Properties.Resources.FPReaderIconTouched, 16, 16);
                                SysTray.iconState.Enqueue(SysTrayIcon.Connected);
                                showResults = showScanResults;
                                break;
                        }

                        // Disposes the replaced icon; for an unmatched state the icon is not
                        // changed, so previous and current are the same object and nothing is
                        // disposed.
                        if ((previousIcon != null) && (previousIcon != trayIcon.Icon))
                        {
                            previousIcon.Dispose();
                        }
                    }
                    else
                    {
                        // Counts down the hold one pass at a time.
                        showResults--;
                    }
                }
                // One pass every m_pollDelayMs, the unit the hold counts are based on.
                Thread.Sleep(m_pollDelayMs);
            }
        }


        /// <summary>
        /// Hides the form before base.OnLoad runs, so only the tray icon is visible.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Hides the window itself.
            Visible = false; // Hide form window.
            // Keeps the hidden form out of the taskbar.
            ShowInTaskbar = false; // Remove from taskbar.

            // Base handling runs after the form is hidden.
            base.OnLoad(e);
        }

        /// <summary>
        /// Override then run the sys tray Close handler, set the worker thread exit flag and shutdown.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments object.</param>
        private void OnClose(object sender, EventArgs e)
        {
            // Removes the tray icon first so it does not remain while the threads are joined.
            trayIcon.Visible = false;
            // Both loops test this flag, so each thread finishes within about one poll interval
            // plus any command it is handling.
            m_running = false;

            // Blocks the UI thread until both loops have returned; networkThread stops its
            // listener before it returns.
            workerThread.Join();
            networkThread.Join();

            // Exits the message loop only after both threads are done.
            Application.Exit();
        }

        /// <summary>
        /// Makes the hidden form window visible.
        /// </summary>
        private void OnVerify(object sender, EventArgs e)
        {
            this.Visible = true;
        }

        /// <summary>
        /// Writes to the console only when the level is at or below m_writeLogDebugLevel.
        /// </summary>
        public static void WriteLog(int debugLevel, String str)
        {
            if (debugLevel <= m_writeLogDebugLevel)
            {
                Console.WriteLine(str);
            }
        }

        /// <summary>
        /// Logs the exception's full ToString text, stack trace included, at the given level.
        /// </summary>
        public static void WriteLog(int debugLevel, Exception e)
        {
            WriteLog(debugLevel, e.ToString());
        }

        /// <summary>
        /// Clean up the resources.
        /// </summary>
        /// <param name="disposing">Whether or not to dispose managed objects.</param>
        protected override void Dispose(bool disposing)
        {
            // trayIcon is disposed inside this branch, so only when disposing is true and
            // components is set.
            if (disposing && (components != null))
            {
                components.Dispose();
                trayIcon.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The handler Parser calls for every client command: 0 means handled and 1 means unknown
        /// or unsupported. Only SetInteger, GetInteger and GetByteArray handle any instances; every
        /// other method returns 1.
        /// </summary>
        public class ClientCommandParser : IClientCommandParser
        {
            /// <summary>
            /// No event is handled, so every SET EVENT command gets a status of 1.
            /// </summary>
            public int SetEvent(MsgEvent instance)
            {
                // Error, the event is not known.
                return 1;
            }

            /// <summary>
            /// The instance number is cast to FingerprintReaderInteger; an instance not listed
            /// falls to default and returns 1.
            /// </summary>
            public int SetInteger(MsgInteger instance, int value)
            {
                int status = 0;

                switch((FingerprintReaderInteger)instance)
                {
                    case FingerprintReaderInteger.Connections:
                        FPReaderWorker.connectionCount = value;
                        break;
                    case FingerprintReaderInteger.RxChars:
                        FPReaderWorker.rxChars = value;
                        break;
                    case FingerprintReaderInteger.TxChars:
                        FPReaderWorker.txChars = value;
                        break;
                    case FingerprintReaderInteger.ArgExceptions:
                        FPReaderWorker.argNullExceptions = value;
                        break;
                    case FingerprintReaderInteger.SocketExceptions:
                        FPReaderWorker.socketExceptions = value;
                        break;
                    case FingerprintReaderInteger.IoException:
                        FPReaderWorker.ioExceptions = value;
                        break;
                    // Stops any running session of either kind; a nonzero value then starts a new
                    // enrollment, while 0 only stops scanning.
                    case FingerprintReaderInteger.EnrollmentScan:
                        if (FPVerifier != null)
                        {
                            FPVerifier.StopScanner();
                            FPVerifier = null;
                        }

                        if (FPEnroller != null)
                        {
                            FPEnroller.StopScanner();
                            FPEnroller = null;
                        }

                        if (value != 0)
                        {
                            // Reset the fingerprint templates.
                            FPReaderWorker.fingerprintImage = null;
                            FPReaderWorker.Template = null;

                            // Start the fingerprint enrollment process.
                            FPEnroller = new FingerprintReader.FPEnrollment();
                            FPEnroller.StartScanner();
                        }
                        break;
                    // Mirror of EnrollmentScan, except that Features is cleared instead of
                    // Template and a verification session is started.
                    case FingerprintReaderInteger.VerificationScan:
                        if (FPEnroller != null)
                        {
                            FPEnroller.StopScanner();
                            FPEnroller = null;
                        }

                        if (FPVerifier != null)
                        {
                            FPVerifier.StopScanner();
                            FPVerifier = null;
                        }

                        if (value != 0)
                        {
                            // Reset the fingerprint templates.
                            FPReaderWorker.fingerprintImage = null;
                            FPReaderWorker.Features = null;

                            // Start the fingerprint verification process.
                            FPVerifier = new FingerprintReader.FPVerification();
                            FPVerifier.StartScanner();
                        }
                        break;
                    // The client reports the outcome: 0 queues NotVerified and any other value
                    // queues Verified; each is shown for the long hold and then reverts to
                    // Connected.
                    case FingerprintReaderInteger.VerificationResults:
                        if (value == 0)
                        {
                            FPReaderWorker.SysTray.iconState.Enqueue(SysTrayIcon.NotVerified);
                        }
                        else
                        {
                            FPReaderWorker.SysTray.iconState.Enqueue(SysTrayIcon.Verified);
                        }
                        break;
                    // Unknown integer instance.
                    default:
                        // Error, the event is not known.
                        status = 1;
                        break;
                }
                
                return status;
            }

            /// <summary>
            /// No integer array is settable.
            /// </summary>
            public int SetIntegerArray(MsgIntegerArray instance, int[] value)
            {
                // Error, the event is not known.
                return 1;
            }

            /// <summary>
            /// No string is settable.
            /// </summary>
            public int SetString(MsgString instance, string str)
            {
                // Error, the event is not known.
                return 1;
            }

            /// <summary>
            /// No string array is settable.
            /// </summary>
            public int SetStringArray(MsgStringArray instance, string[] str)
            {
                // Error, the event is not known.
                return 1;
            }

            /// <summary>
            /// No byte array is settable, so Parser answers SET BYTE_ARRAY with status 1 and sends
            /// no payload back.
            /// </summary>
            public int SetByteArray(MsgByteArray instance, ref byte[] byteArray)
            {
                // Error, the event is not known.
                return 1;
            }

            /// <summary>
            /// Reads the same counters SetInteger writes, plus the reader flag and featuresNeeded;
            /// Parser puts the value ahead of the status in the response.
            /// </summary>
            public int GetInteger(MsgInteger instance, ref int value)
            {
                int status = 0;

                switch ((FingerprintReaderInteger)instance)
                {
                    case FingerprintReaderInteger.Connections:
                        value = FPReaderWorker.connectionCount;
                        break;
                    case FingerprintReaderInteger.RxChars:
                        value = FPReaderWorker.rxChars;
                        break;
                    case FingerprintReaderInteger.TxChars:
                        value = FPReaderWorker.txChars;
                        break;
                    case FingerprintReaderInteger.ArgExceptions:
                        value = FPReaderWorker.argNullExceptions;
                        break;
                    case FingerprintReaderInteger.SocketExceptions:
                        value = FPReaderWorker.socketExceptions;
                        break;
                    case FingerprintReaderInteger.IoException:
                        value = FPReaderWorker.ioExceptions;
                        break;
                    case FingerprintReaderInteger.IsFingerprintReaderAvailable:
                        // The flag is sent as 1 for true and 0 for false.
                        if (FPReaderWorker.isFingerprintReaderAvailable)
                        {
                            value = 1;
                        }
                        else
                        {
                            value = 0;
                        }
                        break;
                    case FingerprintReaderInteger.FingerprintsNeeded:
                        // The count is reported as stored, with no conversion.
                        value = FPReaderWorker.featuresNeeded;
                        break;
                    default:
                        // An unknown instance reports value 0 together with status 1.
                        value = 0;

                        // Error, the event is not known.
                        status = 1;
                        break;
                }
                
                return status;
            }

            /// <summary>
            /// Leaves value untouched, so Parser reports its default two-element array of zeros:
            /// "2^0^0^1".
            /// </summary>
            public int GetIntegerArray(MsgIntegerArray instance, ref int[] value)
            {
                // Error, the event is not known.
                return 1;
            }

            public int GetString(MsgString instance, ref string str)
            {
                // Set to empty so Parser appends an empty field ahead of the status.
                str = "";

                // Error, the event is not known.
                return 1;
            }

            /// <summary>
            /// Leaves str untouched, so Parser reports its default two empty strings: "2^^^1".
            /// </summary>
            public int GetStringArray(MsgStringArray instance, ref string[] str)
            {
                // Error, the event is not known.
                return 1;
            }

            /// <summary>
            /// Parser clears byteArray before this call, so when Template or Features is null
            /// nothing is set and the response announces a length of 0.
            /// </summary>
            public int GetByteArray(MsgByteArray instance, ref byte[] byteArray)
            {
                int status = 0;

                switch((FingerprintReaderByteArray)instance)
                {
                    case FingerprintReaderByteArray.Template:
                        if (FPReaderWorker.Template != null)
                        {
                            // byteArray is passed by ref for Serialize to fill.
                            FPReaderWorker.Template.Serialize(ref byteArray);
                        }
                        break;
                    case FingerprintReaderByteArray.JPEG:
                        // Hands out the stored array itself, which may be null.
                        byteArray = FPReaderWorker.fingerprintImage;
                        break;
                    case FingerprintReaderByteArray.Features:
                        if (FPReaderWorker.Features != null)
                        {
                            // byteArray is passed by ref for Serialize to fill.
                            FPReaderWorker.Features.Serialize(ref byteArray);
                        }
                        break;
                    // Unknown byte-array instance.
                    default:
                        // Error, the event is not known.
                        status = 1;
                        break;
                }

                return status;
            }
        }
    }
}
