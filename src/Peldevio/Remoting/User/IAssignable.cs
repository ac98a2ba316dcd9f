namespace Peldevio.Remoting.User
{
	public interface IAssignable
	{
		void Assign(object value);
	}
}
