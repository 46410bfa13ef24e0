using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using FPReaderSystemTray;

namespace FingerprintReader
{
    /// <summary>
    /// What enrollment and verification share: it drives the reader, shows the reader's events in the tray icon,
    /// keeps the JPEG of each scan, hands the scan's features to Process and signals the client that the scan is complete.
    /// </summary>
    public abstract class FPScanner : DPFP.Capture.EventHandler
    {
        private readonly DPFP.Processing.DataPurpose Purpose;
        private DPFP.Capture.Capture Capturer = null;

        protected FPScanner(DPFP.Processing.DataPurpose purpose)
        {
            Purpose = purpose;
        }

        public void StartScanner()
        {
            Capturer = new DPFP.Capture.Capture();
            Capturer.EventHandler = this;
            Capturer.StartCapture();
        }

        public void StopScanner()
        {
            Capturer.StopCapture();
        }

        /// <summary>
        /// Takes the features of a complete scan.
        /// </summary>
        /// <param name="features">The features extracted for the purpose.</param>
        protected abstract void Process(DPFP.FeatureSet features);

        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            DPFP.Capture.CaptureFeedback feedback = DPFP.Capture.CaptureFeedback.None;
            DPFP.FeatureSet features = null;
            Bitmap picture = null;

            new DPFP.Processing.FeatureExtraction().CreateFeatureSet(Sample, Purpose, ref feedback, ref features);

            if (feedback != DPFP.Capture.CaptureFeedback.Good)
            {
                FPReaderWorker.WriteLog(2, "The scan was rejected: " + feedback.ToString());
                return;
            }

            new DPFP.Capture.SampleConversion().ConvertToPicture(Sample, ref picture);

            using (MemoryStream jpeg = new MemoryStream())
            {
                picture.Save(jpeg, ImageFormat.Jpeg);
                FPReaderWorker.fingerprintImage = jpeg.ToArray();
            }

            Process(features);

            FPReaderWorker.onCompleteEvent = true;
        }

        public void OnFingerGone(object Capture, string ReaderSerialNumber)
        {
            FPReaderWorker.SysTray.iconState.Enqueue(SysTrayIcon.Removed);
        }

        public void OnFingerTouch(object Capture, string ReaderSerialNumber)
        {
            FPReaderWorker.SysTray.iconState.Enqueue(SysTrayIcon.Touched);
        }

        public void OnReaderConnect(object Capture, string ReaderSerialNumber)
        {
            FPReaderWorker.isFingerprintReaderAvailable = true;
            FPReaderWorker.SysTray.iconState.Enqueue(SysTrayIcon.Connected);
        }

        public void OnReaderDisconnect(object Capture, string ReaderSerialNumber)
        {
            FPReaderWorker.isFingerprintReaderAvailable = false;
            FPReaderWorker.SysTray.iconState.Enqueue(SysTrayIcon.NotConnected);
        }
    }
}
