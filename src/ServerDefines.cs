/// <summary>
/// Maps each listed BlobType to its lowercase name, and carries the details of a timed-out request.
/// </summary>
public class ServerDefines {

	public static string BlobTypeToString( BlobType blobType ) {
		switch ( blobType ) {
			case BlobType.WORLD:	            return "world";
			case BlobType.INVENTORY:            return "inventory";
			case BlobType.CAMPAIGN:             return "campaign";
			case BlobType.NATION:	            return "nation";
			case BlobType.ACHIEVEMENTS:         return "achievements";
			case BlobType.ENTITIES:             return "entities";
			case BlobType.COMPONENTS:           return "components";

			// Any BlobType without a case yields an empty string, so callers cannot tell an
			// unmapped value from a real name without checking for empty.
			default: return string.Empty;
		}
	}

}

public class TimeoutRequestModel {

	public int elapsedTime;
	public string url;
	public int numOpenRequests;

	/// <summary>
	/// Copies the three arguments into a new instance without validating them.
	/// </summary>
	public static TimeoutRequestModel Get( string url, int elapsedTime, int numOpenRequests ) {
		return new TimeoutRequestModel() { elapsedTime = elapsedTime, url = url, numOpenRequests = numOpenRequests };
	}

}
