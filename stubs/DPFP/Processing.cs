// Stand-in for the processing part of the fingerprint reader SDK, not the SDK itself.
// A feature set is the image scaled down to 16 x 16 grey levels; an enrollment takes
// four feature sets, and its template is their average.
using System;
using System.Collections.Generic;
using System.Drawing;
using DPFP.Capture;

namespace DPFP.Processing
{
    public enum DataPurpose
    {
        Enrollment,
        Verification
    }

    public class FeatureExtraction
    {
        private const int Side = 16;

        public void CreateFeatureSet(Sample Sample, DataPurpose Purpose, ref CaptureFeedback Feedback, ref FeatureSet FeatureSet)
        {
            Bitmap picture;

            try
            {
                picture = Sample.ToBitmap();
            }
            catch (ArgumentException)
            {
                Feedback = CaptureFeedback.None;
                FeatureSet = null;
                return;
            }

            byte[] features = new byte[Side * Side];

            using (picture)
            using (Bitmap scaled = new Bitmap(picture, Side, Side))
            {
                for (int y = 0; y < Side; y++)
                    for (int x = 0; x < Side; x++)
                    {
                        Color c = scaled.GetPixel(x, y);
                        features[y * Side + x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                    }
            }

            Feedback = CaptureFeedback.Good;
            FeatureSet = new FeatureSet(features);
        }
    }

    public class Enrollment
    {
        public enum Status
        {
            Insufficient,
            Ready
        }

        private const int FeatureSetsNeeded = 4;
        private readonly List<FeatureSet> added = new List<FeatureSet>();

        public uint FeaturesNeeded
        {
            get { return (uint)(FeatureSetsNeeded - added.Count); }
        }

        public Status TemplateStatus
        {
            get { return FeaturesNeeded == 0 ? Status.Ready : Status.Insufficient; }
        }

        public Template Template { get; private set; }

        public void AddFeatures(FeatureSet FeatureSet)
        {
            if (TemplateStatus == Status.Ready)
                throw new InvalidOperationException("The enrollment is complete.");

            added.Add(FeatureSet);

            if (TemplateStatus == Status.Ready)
            {
                byte[] template = new byte[FeatureSet.Bytes.Length];

                for (int i = 0; i < template.Length; i++)
                {
                    int sum = 0;
                    foreach (FeatureSet features in added)
                        sum += features.Bytes[i];
                    template[i] = (byte)(sum / added.Count);
                }

                Template = new Template(template);
            }
        }
    }
}
