namespace Quaritra.Internal.Platform
{
	/// <summary>
	/// The kind of value a protected data slot holds; passed to the native library as an int.
	/// </summary>
	public enum EUnityDataType
	{
		U_NORMAL,
		U_FLOAT,
		U_DOUBLE
	}
}
