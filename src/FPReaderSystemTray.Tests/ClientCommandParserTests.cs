using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using NSMsgCodec;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FPReaderSystemTray.Tests
{
    // The program's handler as the network thread calls it, with the stand-in reader's folder.
    public class ClientCommandParserTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance gets a folder
        /// no other instance uses.
        /// </summary>
        private readonly string reader = Path.Combine(Path.GetTempPath(), "fpreader-" + Guid.NewGuid().ToString("N"));

        public ClientCommandParserTests()
        {
            Directory.CreateDirectory(reader);
            Environment.SetEnvironmentVariable("DPFP_READER_FOLDER", reader);
            // Replaces the shared static queue, so the icon states checked later come from this
            // test instance.
            FPReaderWorker.SysTray = new FPReaderWorker.SysTrayIconQueue(5);
        }

        public void Dispose()
        {
            // The scan flag is reset while the folder still exists; only after that is the folder
            // removed with its contents.
            Set(FingerprintReaderInteger.EnrollmentScan, 0);
            Directory.Delete(reader, true);
        }

        private static string Set(FingerprintReaderInteger instance, int value)
        {
            // Encodes the command to bytes and decodes it back, so the round trip through the
            // codec is part of every test.
            return MsgCodecTests.Serve(new FPReaderWorker.ClientCommandParser(), MsgCodec.SetInteger((int)instance, value));
        }

        private static string Get(FingerprintReaderInteger instance)
        {
            return MsgCodecTests.Serve(new FPReaderWorker.ClientCommandParser(), MsgCodec.GetInteger((int)instance));
        }

        private static byte[] Get(FingerprintReaderByteArray instance)
        {
            byte[] byteArray = null;
            // Built by hand because Serve drops the byte array the handler returns through the ref
            // argument.
            string message = "V4.0^CLIENT_COMMAND^GET^BYTE_ARRAY^" + (int)instance;
            string answer = MsgCodec.ClientCommand.Parser(new FPReaderWorker.ClientCommandParser(), message, ref byteArray);
            // The answer ends with the array's length (0 when null), status 0 and two empty
            // fields; this checks that the length matches the array actually returned.
            Assert.EndsWith("^" + (byteArray == null ? 0 : byteArray.Length) + "^0^^", answer);
            // A null array becomes an empty one, so callers can use Assert.Empty without a null
            // check.
            return byteArray ?? new byte[0];
        }

        // Presses a finger: an image of the given size and shade goes into the reader's folder.
        private void Press(int width, int shade)
        {
            // The image is written outside the reader's folder and then moved in, so the poller
            // never reads a half-written file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");

            using (Bitmap image = new Bitmap(width, 30))
            using (Graphics g = Graphics.FromImage(image))
            {
                // The shade fills the background and the black ellipse covers the left half, so a
                // different width or shade gives different grey features.
                g.Clear(Color.FromArgb(shade, shade, shade));
                g.FillEllipse(Brushes.Black, 0, 0, width / 2, 20);
                image.Save(file, ImageFormat.Png);
            }

            // Cleared before the move, so a flag left true by an earlier press is not taken as
            // this one.
            FPReaderWorker.onCompleteEvent = false;
            File.Move(file, Path.Combine(reader, Path.GetFileName(file)));
            // Waits at most 100 × 50 ms = 5 s for the scan to complete.
            for (int i = 0; i < 100 && !FPReaderWorker.onCompleteEvent; i++)
                Thread.Sleep(50);
            Assert.True(FPReaderWorker.onCompleteEvent);
        }

        [Fact]
        public void CountersAreReadAndReset()
        {
            // Set directly on the static, so the GET below must report exactly 42.
            FPReaderWorker.rxChars = 42;

            // A GET answer is instance, value, status: RxChars is instance 1.
            Assert.Equal("V4.0^CLIENT_RESPONSE^GET^INTEGER^1^42^0", Get(FingerprintReaderInteger.RxChars));
            // A SET answer carries only instance and status.
            Assert.Equal("V4.0^CLIENT_RESPONSE^SET^INTEGER^1^0", Set(FingerprintReaderInteger.RxChars, 0));
            Assert.Equal(0, FPReaderWorker.rxChars);
        }

        [Fact]
        public void WrongVersionCommandAndInstanceAreAnsweredWithErrors()
        {
            FPReaderWorker.ClientCommandParser handler = new FPReaderWorker.ClientCommandParser();
            byte[] none = null;

            // Header errors come back as plain text, not as a protocol response; each line breaks
            // one field in turn.
            Assert.Equal("Invalid protocol version V3.0", MsgCodec.ClientCommand.Parser(handler, "V3.0^CLIENT_COMMAND^GET^INTEGER^0", ref none));
            Assert.Equal("Invalid protocol command SERVICE_COMMAND", MsgCodec.ClientCommand.Parser(handler, "V4.0^SERVICE_COMMAND^GET^INTEGER^0", ref none));
            Assert.Equal("Invalid protocol get or set command PUT", MsgCodec.ClientCommand.Parser(handler, "V4.0^CLIENT_COMMAND^PUT^INTEGER^0", ref none));
            Assert.Equal("Invalid protocol sub command NUMBER", MsgCodec.ClientCommand.Parser(handler, "V4.0^CLIENT_COMMAND^GET^NUMBER^0", ref none));
            // Unknown instance 99: the GET still answers, with value 0 and status 1.
            Assert.Equal("V4.0^CLIENT_RESPONSE^GET^INTEGER^99^0^1", Get((FingerprintReaderInteger)99));
            Assert.Equal("V4.0^CLIENT_RESPONSE^SET^INTEGER^99^1", Set((FingerprintReaderInteger)99, 0));
        }

        [Fact]
        public void EnrollmentMakesATemplateFromFourScans()
        {
            // Starts an enrollment; the template stays empty until four scans are in.
            Set(FingerprintReaderInteger.EnrollmentScan, 1);
            Assert.Empty(Get(FingerprintReaderByteArray.Template));

            for (int scan = 0; scan < 4; scan++)
            {
                // FingerprintsNeeded is instance 10; it reads 4, 3, 2, 1 before the presses, whose
                // shades are 0, 60, 120, 180.
                Assert.Equal("V4.0^CLIENT_RESPONSE^GET^INTEGER^10^" + (4 - scan) + "^0", Get(FingerprintReaderInteger.FingerprintsNeeded));
                Press(40, 60 * scan);
            }

            Assert.Equal("V4.0^CLIENT_RESPONSE^GET^INTEGER^10^0^0", Get(FingerprintReaderInteger.FingerprintsNeeded));
            Assert.NotEmpty(Get(FingerprintReaderByteArray.Template));
        }

        [Fact]
        public void VerificationKeepsEachScansFeaturesAndShowsTheResult()
        {
            Set(FingerprintReaderInteger.VerificationScan, 1);

            // The poller raises the connect event before it reads any file, so after the press the
            // reader counts as available (instance 9).
            Press(40, 200);
            Assert.Equal("V4.0^CLIENT_RESPONSE^GET^INTEGER^9^1^0", Get(FingerprintReaderInteger.IsFingerprintReaderAvailable));
            byte[] first = Get(FingerprintReaderByteArray.Features);
            // The JPEG keeps the pressed image's size of 40 × 30.
            using (Image jpeg = Image.FromStream(new MemoryStream(Get(FingerprintReaderByteArray.JPEG))))
                Assert.Equal(new Size(40, 30), jpeg.Size);

            // A wider, darker press must give features that differ from those of the first press.
            Press(50, 100);
            Assert.NotEmpty(first);
            Assert.NotEqual(first, Get(FingerprintReaderByteArray.Features));

            // Sending 0 and then 1 should queue both NotVerified and Verified.
            Set(FingerprintReaderInteger.VerificationResults, 0);
            Set(FingerprintReaderInteger.VerificationResults, 1);
            Assert.Contains(SysTrayIcon.NotVerified, FPReaderWorker.SysTray.iconState.ToArray());
            Assert.Contains(SysTrayIcon.Verified, FPReaderWorker.SysTray.iconState.ToArray());
        }
    }
}
