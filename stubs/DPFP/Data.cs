// Stand-in for the fingerprint reader SDK's data types, not the SDK itself: a sample is
// the bytes of an image file taken from the stand-in reader's folder (see Capture.cs),
// a feature set and a template are the bytes computed from such images.
using System;
using System.Drawing;
using System.IO;

namespace DPFP
{
    public class Sample
    {
        internal readonly byte[] Image;

        internal Sample(byte[] image)
        {
            Image = image;
        }

        // Decodes the image; throws ArgumentException when the bytes are not an image.
        internal Bitmap ToBitmap()
        {
            using (Image image = System.Drawing.Image.FromStream(new MemoryStream(Image)))
            {
                return new Bitmap(image);
            }
        }
    }

    // What a feature set and a template share: their bytes.
    public abstract class Data
    {
        internal readonly byte[] Bytes;

        internal Data(byte[] bytes)
        {
            Bytes = bytes;
        }

        public void Serialize(ref byte[] bytes)
        {
            bytes = (byte[])Bytes.Clone();
        }
    }

    public class FeatureSet : Data
    {
        internal FeatureSet(byte[] bytes) : base(bytes)
        {
        }
    }

    public class Template : Data
    {
        internal Template(byte[] bytes) : base(bytes)
        {
        }
    }
}
