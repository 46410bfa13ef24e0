// Stand-in for the fingerprint reader device and the capture part of its SDK, not the SDK itself.
// The reader is the folder named by the environment variable DPFP_READER_FOLDER: it counts as
// connected while that folder exists, and each file put into it is one finger press (touch,
// complete with the file's image as the sample, gone). The file is consumed.
using System;
using System.Drawing;
using System.IO;
using System.Threading;

namespace DPFP.Capture
{
    public enum CaptureFeedback
    {
        None,
        Good
    }

    public interface EventHandler
    {
        void OnComplete(object Capture, string ReaderSerialNumber, Sample Sample);
        void OnFingerGone(object Capture, string ReaderSerialNumber);
        void OnFingerTouch(object Capture, string ReaderSerialNumber);
        void OnReaderConnect(object Capture, string ReaderSerialNumber);
        void OnReaderDisconnect(object Capture, string ReaderSerialNumber);
    }

    public class Capture
    {
        private const string ReaderSerialNumber = "stand-in";
        private const int PollDelayMs = 100;

        private readonly string folder = Environment.GetEnvironmentVariable("DPFP_READER_FOLDER");
        private volatile bool running;
        private Thread poller;

        public EventHandler EventHandler { get; set; }

        public void StartCapture()
        {
            running = true;
            poller = new Thread(Poll) { IsBackground = true };
            poller.Start();
        }

        public void StopCapture()
        {
            running = false;
            poller.Join();
        }

        private void Poll()
        {
            bool connected = false;

            while (running)
            {
                bool present = !String.IsNullOrEmpty(folder) && Directory.Exists(folder);

                if (present != connected)
                {
                    connected = present;

                    if (connected)
                        EventHandler.OnReaderConnect(this, ReaderSerialNumber);
                    else
                        EventHandler.OnReaderDisconnect(this, ReaderSerialNumber);
                }

                if (connected)
                {
                    string[] files = Directory.GetFiles(folder);
                    Array.Sort(files, StringComparer.Ordinal);

                    foreach (string file in files)
                    {
                        if (!running)
                            break;

                        byte[] image = File.ReadAllBytes(file);
                        File.Delete(file);

                        EventHandler.OnFingerTouch(this, ReaderSerialNumber);
                        EventHandler.OnComplete(this, ReaderSerialNumber, new Sample(image));
                        EventHandler.OnFingerGone(this, ReaderSerialNumber);
                    }
                }

                Thread.Sleep(PollDelayMs);
            }
        }
    }

    public class SampleConversion
    {
        public void ConvertToPicture(Sample Sample, ref Bitmap Bitmap)
        {
            Bitmap = Sample.ToBitmap();
        }
    }
}
