/*
 * Holds a print request whose text is stored either as plain text or as GZip-compressed Base64,
 * and the format marker decides how it is read back.
 */
using System;
using StandardPure;

namespace JalsaLix.ApiContracts
{
    public class PrintObjectRequest
    {
        public Guid DevConfId { get; set; }
        public string ObjectName { get; set; }
        public string RawData { get; set; }
        public string RawDataFormat { get; set; }
        public int? PrintLogoIdx { get; set; }
        public bool IsCheckHealth { get; set; }

        public virtual bool IsRawDataFormatGzipText()
        {
            // The match is exact and case-sensitive, so any other value, including null, means
            // RawData is returned as it is.
            return this.RawDataFormat == "GZIP_TEXT";
        }

        public virtual string GetPrintableText()
        {
            var text = this.RawData;
            if (IsRawDataFormatGzipText())
            {
                text = CompressionHelper.TryDecompressStringGZipInBase64(this.RawData);
            }
            return text;
        }

        /// <summary>
        /// Returns the same instance so calls can be chained; passing false clears the marker so
        /// GetPrintableText returns RawData unchanged.
        /// </summary>
        public virtual PrintObjectRequest SetPrintableText(string text, bool isGzipBase64 = true)
        {
            if (isGzipBase64)
            {
                this.RawData = CompressionHelper.TryCompressStringGZipInBase64(text);
                this.RawDataFormat = "GZIP_TEXT";
            }
            else
            {
                this.RawData = text;
                this.RawDataFormat = null;
            }
            return this;
        }

    }
}
