using Peldevio.Remoting.User;

namespace Brinotia.Remoting
{
    public interface IBrinotiaUserModel : IUserModel
    {
        UserProperty<float> Revenue { get; }
    }
}
