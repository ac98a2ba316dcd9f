using Peldevio.Serializer;

namespace Peldevio
{
    public interface IProgressSchemeDeserializer : IDeserializer<IProgressScheme>
    {
    }
}
