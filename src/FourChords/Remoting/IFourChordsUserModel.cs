using Peldevio.Remoting.User;

namespace FourChords.Remoting
{
    public interface IFourChordsUserModel : IUserModel
    {
        UserProperty<float> Revenue { get; }
    }
}
