/*
 * Software, description and date of the file's encoding, set only within this assembly; the date
 * defaults to default(DateTime) until assigned.
 */
using System;

namespace MusicXml.Domain
{
    public class Encoding
    {
        internal Encoding()
        {
            Software = string.Empty;
            Description = string.Empty;
            EncodingDate = new DateTime();
        }

        public string Software { get; internal set; }

        public string Description { get; internal set; }

        public DateTime EncodingDate { get; internal set; }
    }
}
