/*
 * Names the property-list encodings a caller can choose, including Auto.
 */
using System.Xml;

namespace PlistCS
{
    public enum plistType
    {
        Auto, Binary, Xml
    }
}
