using FPReaderSystemTray;

namespace FingerprintReader
{
    /// <summary>
    /// Scans a finger to enroll it: the features of each scan are added until the template is ready.
    /// </summary>
    public class FPEnrollment : FPScanner
    {
        private readonly DPFP.Processing.Enrollment Enroller = new DPFP.Processing.Enrollment();

        public FPEnrollment() : base(DPFP.Processing.DataPurpose.Enrollment)
        {
            FPReaderWorker.featuresNeeded = (int)Enroller.FeaturesNeeded;
        }

        protected override void Process(DPFP.FeatureSet features)
        {
            if (Enroller.TemplateStatus == DPFP.Processing.Enrollment.Status.Ready)
            {
                return;
            }

            Enroller.AddFeatures(features);
            FPReaderWorker.featuresNeeded = (int)Enroller.FeaturesNeeded;

            if (Enroller.TemplateStatus == DPFP.Processing.Enrollment.Status.Ready)
            {
                FPReaderWorker.Template = Enroller.Template;
            }
        }
    }
}
