/// <summary>
/// Data formats: None, plain JSON, GZip-compressed JSON, and GZip-compressed JSON encoded as
/// Base64.
/// </summary>
public enum BinaryDataFormat
{
	None,
	Json,
	JsonGZipBase64,
	JsonGZip
}
