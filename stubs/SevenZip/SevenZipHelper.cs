// Stand-in for the LZMA SDK's SevenZipHelper (outside code that no registry serves): it decodes an
// LZMA-alone stream by handing on to SharpCompress's LzmaStream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    public static class SevenZipHelper
    {
        /// <summary>
        /// The stream holds 5 property bytes, the decoded size as 8 little-endian bytes (-1 when
        /// unknown, the data then ending with an end marker), then the compressed data.
        /// </summary>
        public static byte[] Decompress(byte[] inputBytes)
        {
            var properties = new byte[5];
            Array.Copy(inputBytes, properties, 5);
            var outSize = BitConverter.ToInt64(inputBytes, 5);
            using (var input = new MemoryStream(inputBytes, 13, inputBytes.Length - 13))
            using (var lzma = new LzmaStream(properties, input, input.Length, outSize))
            using (var output = new MemoryStream())
            {
                lzma.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
