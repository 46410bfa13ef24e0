using FPReaderSystemTray;

namespace FingerprintReader
{
    /// <summary>
    /// Scans a finger to verify it: the features of each scan are kept for the client to read.
    /// </summary>
    public class FPVerification : FPScanner
    {
        public FPVerification() : base(DPFP.Processing.DataPurpose.Verification)
        {
        }

        protected override void Process(DPFP.FeatureSet features)
        {
            FPReaderWorker.Features = features;
        }
    }
}
