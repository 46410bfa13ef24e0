using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using NSMsgCodec;
using Xunit;

namespace FPReaderSystemTray.Tests
{
    public class FormTests
    {
        [Fact]
        public void TheFormServesAClientAndClosesFromItsTrayMenu()
        {
            FPReaderWorker form = null;
            // form is assigned on the UI thread; the test thread reads it only through the
            // SpinUntil below.
            Thread ui = new Thread(() => { form = new FPReaderWorker(); Application.Run(form); });
            // Windows Forms needs a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            using (TcpClient client = Connect())
            {
                NetworkStream stream = client.GetStream();
                byte[] command = MsgCodec.GetInteger((int)FingerprintReaderInteger.Connections);
                byte[] answer = new byte[MsgCodec.RX_BUFFER_SIZE];

                stream.Write(command, 0, command.Length);
                // A missing answer makes Read throw after 5 s instead of hanging the test.
                stream.ReadTimeout = 5000;
                // Connections is instance 0; its value 1 is this client. One Read is taken to
                // return the whole answer.
                Assert.Equal("V4.0^CLIENT_RESPONSE^GET^INTEGER^0^1^0", MsgCodec.ConvertToUnicode(answer, stream.Read(answer, 0, answer.Length)));

                // A brace in a command is logged as text, not read as a format item.
                command = MsgCodec.ConvertToASCII("V4.0^CLIENT_COMMAND^GET^{0}^0");
                stream.Write(command, 0, command.Length);
                Assert.Equal("Invalid protocol sub command {0}", MsgCodec.ConvertToUnicode(answer, stream.Read(answer, 0, answer.Length)));

                // Closed while the client is still connected.
                Assert.True(SpinWait.SpinUntil(() => form != null && form.IsHandleCreated, 10000));
                form.BeginInvoke((MethodInvoker)(() => FPReaderWorker.trayIcon.ContextMenu.MenuItems[0].PerformClick()));
                Assert.True(ui.Join(10000));
            }
        }

        private static TcpClient Connect()
        {
            // Each of attempts 0 to 99 that fails sleeps 100 ms; when attempt 100 fails, the
            // filter is false and the SocketException propagates, about 10 s in all.
            for (int i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", 4533);
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
