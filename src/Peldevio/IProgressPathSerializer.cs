using Peldevio.Serializer;

namespace Peldevio
{
    public interface IProgressPathSerializer : ISerializer<IProgressPath>
    {
    }
}
