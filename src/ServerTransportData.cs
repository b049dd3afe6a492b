using System;
using System.Collections.Generic;

public class ServerTransportData  {

	/*
	 * The label is for debugging purposes, so we can figure out which ServerTransportData generated the code in the log.
	 */
	public ServerTransportData( string labelIn ) {
		// The label is only for tracing this request in logs; it is not sent to the server.
		Label = Util.DEBUGSTRING( labelIn );
	}

	/* Generated STD data; make sure to fill out memebers! */
	public string Label					= "???";
	/// <summary>
	/// A value of -1 marks these timings as not yet recorded.
	/// </summary>
	public double TimeCreated			= -1;
	public double RequestStartTime    	= -1;
	public float  TimeAlive				= -1;

	/** NOTE:  The rest of these are initilaized in the request when we actually make the STD. */
	public enum ReturnCode
	{
		/// <summary>
		/// Only these four status codes have names; any other code the server returns is still
		/// stored in RetCode as a plain number.
		/// </summary>
		PURCHASE_VERIFICATION_PENDING	= 106,
		OK								= 200,
		NOCONTENT						= 204,
		NOTFOUND						= 404,
	}
	
	public bool RetryForever = false;
	/// <summary>
	/// Retries stop at this count unless RetryForever is set.
	/// </summary>
	public int MaxRetries             = GlobalVars.MINOR_REQUEST_RETRIES;
	public float  lastRetryTime = 0;
	
	/// <summary>
	/// Defaults to a handler that does nothing, so invoking it is harmless when no failure handler
	/// has been assigned.
	/// </summary>
	public System.Action OnRetryFailed      = _OnRetryFailed;
    public bool RampingRetryTime = false;
	public System.Action OnRetry; 
	
	// things like TOYSDK will need the double serialized response
	public bool JSONTextShouldCompress = false;
	
	/** Double serialize hooey... and responses required for query-json requests.... */
	public BinaryDataFormat BinaryDataFormatPost;
	public BinaryDataFormat BinaryDataFormatResponseRequest;

	/* debug things */
	
	public bool AbsolutePath = false;
	public bool S3 = false;
	public int NumRetries = 0;
	public RequestType RequestType;	/** To let the requester know what the request is FOR when we send it back from the server. */
	public bool IsQueued = false, IsAnalyticsRequest = false, IsSplunkLog=false;
	public ServerTransportQueueType QueueType; // which queue to put the STD into
	
	/*
	 * This is the `assembled' URL.  Copy the file name (query undry if applicable) into URL after calling Init.
	 */
	public string URL; /** Don't prefill this so we know where it is set. */
	

	public string HTTPVerb;
	public bool UsesCredentials = false; /** By default, we don't use creds, we should proboaby enforce this. */
	public Boolean IsSecondaryCommunication = false; // Secondary to the main request -- send along the maint session ID automatically
	
	public Boolean SendsCALLALIOServerAuthData = false;
	
	/** Used if you want to specify this instead of using the global one. */
	public PlayerModel  CALLALIOAuthPlayerModel = null;
	/// <summary>
	/// Applies only when SendsCALLALIOServerAuthData is true; 0 means no explicit player was chosen.
	/// </summary>
	public int CALLALIOAuthPlayerId = 0;
	
	/** Our user's login info.  Make sure you FILL THIS OUT OR ELSE...*/
	public string Username	= null;
	public string Password	= null;

	// data to send back to the server
	/// <summary>
	/// String data to send back to the server.
	/// </summary>
	public string StringData = null;
    public byte[] ByteData = null;

	/** The result of the STD; filled out by onFinished */
	public bool Success = false;
	/// <summary>
	/// Meaningful only after the request has finished; read Success first.
	/// </summary>
	public ReturnCode RetCode;
	public object ExtraData = null;
	
	
	/** Set this to true to send basic auth, we use it for SNS / object media uploads for now. */
	public bool UsesBasicCredentials = false;
	public bool UsesDigestCredentials = false;

	/************************* variables constants **********************************/

	public float ServerConnectTimeoutTime = GlobalVars.DEFAULT_SERVER_CONNECT_TIMEOUT_TIME;
	/// <summary>
	/// Both timeouts default to global values; set them per request to override.
	/// </summary>
	public float RequestTimeoutTime = GlobalVars.MINOR_REQUEST_TIMEOUT_TIME;

	/** For things* Wrapped in a session; this is done automatically. */
	public bool HasSessionParams = true;

	#region IRequestKeyReactor implementation

    
    	/// <summary>
		/// How currently connected objects will pull data off of responses set to this model.
		/// 
		/// Examples can be found in PlayerModel and SlotResourceModel
		/// </summary>
		public Dictionary<string, object> ReturnKeys;

		/*
		 * Contains the ServerCallbacks to handle responses after the response data is parsed (so that requests don't need to carry around
		 * those additional behevior classes).
		 * 
		 * The different types of callbacks are available in Server.cs.
		 */
		public ServerCallbacks callbacks;

		#endregion



		private static System.Action blt;

	private static void _OnRetryFailed() {
	}

}
