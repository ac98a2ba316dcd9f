/*
 * Pairs a type tag with an untyped Element that callers must cast according to Type.
 */
namespace MusicXml.Domain
{
    public class MeasureElement
    {
        public MeasureElementType Type { get; set; }

        public object Element { get; set; }
    }
}
