// Stand-in for the BestHTTP plug-in: the credentials of a request.
namespace BestHTTP.Authentication
{
	public enum AuthenticationTypes
	{
		Unknown,
		Basic,
		Digest
	}

	public class Credentials
	{
		public AuthenticationTypes Type { get; private set; }
		public string UserName { get; private set; }
		public string Password { get; private set; }

		public Credentials(AuthenticationTypes type, string userName, string password)
		{
			Type = type;
			UserName = userName;
			Password = password;
		}
	}
}
