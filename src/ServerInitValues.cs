using System;

/// <summary>
/// Where the client finds its game server. The address is a setting: the environment variable
/// GAME_SERVER_URL, else the file "server_url.txt" in the working folder, else this machine on
/// DEFAULT_PORT. The bundles and other files come from the same server under s3URL.
/// </summary>
public class ServerInitValues
{
	public const int DEFAULT_PORT = 8080;
	public const string URL_SETTING = "GAME_SERVER_URL";
	public const string URL_SETTING_FILE = "server_url.txt";

	public string baseURL;
	public string appURLPrefix;
	public string s3URL;
	public PostAuthFunc auth_func;

	public ServerInitValues()
	{
		baseURL = GetServerURL();
		appURLPrefix = string.Empty;
		s3URL = baseURL + "s3/";
		auth_func = null;
	}

	public static string GetServerURL()
	{
		string url = Environment.GetEnvironmentVariable(URL_SETTING);
		if (string.IsNullOrEmpty(url) && System.IO.File.Exists(URL_SETTING_FILE))
		{
			url = System.IO.File.ReadAllText(URL_SETTING_FILE).Trim();
		}
		if (string.IsNullOrEmpty(url))
		{
			url = "http://127.0.0.1:" + DEFAULT_PORT + "/";
		}
		if (!url.EndsWith("/"))
		{
			url += "/";
		}
		return url;
	}
}
