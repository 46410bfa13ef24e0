/*
 * Round-trips messages through MsgCodec, with Recorder as the service's handler, the client's
 * handler or both. Serve decodes encoded bytes to a string and parses them as a client command,
 * returning only the response text. The service's answer is then fed to ServiceCommand.Parser as
 * the client would see it.
 */
using NSMsgCodec;
using Xunit;

namespace FPReaderSystemTray.Tests
{
    public class MsgCodecTests
    {
        internal static string Serve(IClientCommandParser handler, byte[] message)
        {
            byte[] byteArray = null;
            // The byte array the handler may return is dropped; only the response string is kept.
            return MsgCodec.ClientCommand.Parser(handler, MsgCodec.ConvertToUnicode(message, message.Length), ref byteArray);
        }

        [Fact]
        public void ArraysAreSetThroughTheClientCommandParser()
        {
            Recorder server = new Recorder();

            // A SET array answer carries instance 3 and status 0; the values themselves reach the
            // handler.
            Assert.Equal("V4.0^CLIENT_RESPONSE^SET^INTEGER_ARRAY^3^0", Serve(server, MsgCodec.SetIntegerArray(3, new[] { 7, 8 })));
            Assert.Equal(new[] { 7, 8 }, server.Integers);
            Assert.Equal("V4.0^CLIENT_RESPONSE^SET^STRING_ARRAY^3^0", Serve(server, MsgCodec.SetStringArray(3, new[] { "a", "b" })));
            Assert.Equal(new[] { "a", "b" }, server.Strings);

            // An empty array also reaches the handler and replaces the earlier one.
            Serve(server, MsgCodec.SetIntegerArray(3, new int[0]));
            Assert.Empty(server.Integers);
        }

        [Fact]
        public void ArraysAnsweredByTheServiceAreReadBackByTheClient()
        {
            Recorder server = new Recorder { Integers = new[] { 7, 8 }, Strings = new[] { "a", "b" } };
            Recorder client = new Recorder();

            // The server's response string is the input of the client side; the third argument is
            // passed as null.
            MsgCodec.ServiceCommand.Parser(client, Serve(server, MsgCodec.GetIntegerArray(2)), null);
            MsgCodec.ServiceCommand.Parser(client, Serve(server, MsgCodec.GetStringArray(2)), null);

            Assert.Equal(new[] { 7, 8 }, client.Integers);
            Assert.Equal(new[] { "a", "b" }, client.Strings);

            // A fresh Recorder holds empty arrays, so the client's arrays are replaced by empty
            // ones, not left as they were.
            Recorder empty = new Recorder();
            MsgCodec.ServiceCommand.Parser(client, Serve(empty, MsgCodec.GetIntegerArray(2)), null);
            MsgCodec.ServiceCommand.Parser(client, Serve(empty, MsgCodec.GetStringArray(2)), null);

            Assert.Empty(client.Integers);
            Assert.Empty(client.Strings);
        }

        [Fact]
        public void AClientReadsAGetAnsweredByTheProgram()
        {
            // TxChars is instance 2, so the expected answer carries 2 and then the value 5.
            FPReaderWorker.txChars = 5;
            Recorder client = new Recorder();

            string answer = Serve(new FPReaderWorker.ClientCommandParser(), MsgCodec.GetInteger((int)FingerprintReaderInteger.TxChars));

            Assert.Equal("V4.0^CLIENT_RESPONSE^GET^INTEGER^2^5^0", answer);
            // The service parser returns the tail of the answer, here value 5 and status 0.
            Assert.Equal("5^0", MsgCodec.ServiceCommand.Parser(client, answer, null));
            Assert.Equal(5, client.Value);
        }

        [Fact]
        public void AClientReadsTheOnCompleteEvent()
        {
            Recorder client = new Recorder();
            // OnComplete is unsolicited event 0; the client answers with SERVICE_RESPONSE SET
            // EVENT 0 and status 0.
            byte[] signal = MsgCodec.SignalEvent((int)FingerprintReaderEvent.OnComplete);

            string answer = MsgCodec.ServiceCommand.Parser(client, MsgCodec.ConvertToUnicode(signal, signal.Length), null);

            Assert.Equal("V4.0^SERVICE_RESPONSE^SET^EVENT^0^0", answer);
            Assert.Equal((MsgUnsolicitedEvent)FingerprintReaderEvent.OnComplete, client.Event);
        }
    }
}
