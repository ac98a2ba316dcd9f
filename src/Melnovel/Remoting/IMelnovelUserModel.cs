using Peldevio.Remoting.User;

namespace Melnovel.Remoting {
    public interface IMelnovelUserModel : IUserModel {
    }
}
