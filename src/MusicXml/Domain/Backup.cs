/*
 * Duration, in the measure's divisions, by which a MusicXML backup moves the time position back.
 */
namespace MusicXml.Domain
{
    public class Backup
    {
        public int Duration { get; set; }
    }
}
