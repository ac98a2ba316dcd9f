using Peldevio.Serializer;

namespace Peldevio
{
    public interface IProgressPathDeserializer : IDeserializer<IProgressPath>
    {
    }
}
