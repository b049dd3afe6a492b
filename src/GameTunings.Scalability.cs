/*
 * Sorts the device into low-memory, low-CPU and low-GPU classes from Unity's SystemInfo, whether
 * it meets a caller-supplied minimum spec, and which texture compression it uses, all held in
 * static fields. Init must run once before any getter, because it derives every flag and then
 * picks the compression format last. Update keeps a running frame-rate average over fixed batches
 * of frames, which GetFPS reports. Other classes read the results through getters, and
 * GetAssetQuality turns the combined low-end flag into SD or HD bundles.
 */
using System.Runtime.InteropServices;

public static class ScalabilityMgr
{		
	/// <summary>
	/// Member order fixes the integer values ETC=0 through DXT=3, which must match the native
	/// GetCompressionType result that is cast to this enum.
	/// </summary>
	public enum CompressionType
	{
		ETC,
		PVRTC,
		ATC,
		DXT
	}

	private static bool m_lowMemDevice;
	private static bool m_lowCPUDevice;
	private static bool m_lowGPUDevice;
    /// <summary>
    /// Starts true and only Init's minimum checks clear it, so a device passes until some check
    /// fails.
    /// </summary>
    private static bool m_meetsMinspec = true;
	/// <summary>
	/// Set once at the end of Init from the three other low flags; m_meetsMinspec plays no part in
	/// it.
	/// </summary>
	private static bool m_lowEndDevice;
	private static CompressionType m_compressionType;
	private static bool m_isKindle;
	private static bool m_isTegra;

	//fps tracker related variables
	private static float m_curTime;
	private static int m_numFrames;
	/// <summary>
	/// -1 marks "no batch measured yet"; GetFPS tests for it.
	/// </summary>
	private static float m_fps = -1f;
	private const int FRAMES_TO_AVERAGE = 30;

    #region DLLCalls
    /// <summary>
    /// Only called from the Android branch of SetDeviceCompressionInternal, so other platforms
    /// never load this native library.
    /// </summary>
    [DllImport("sncandroidshim", EntryPoint="GetCompressionType")]
	public extern static int GetCompressionType();
    #endregion

    /// <summary>
    /// Flags are only ever set to true here, except m_meetsMinspec and the last GPU-name check, so
    /// a second call can add flags but cannot clear most of them.
    /// </summary>
    public static void Init( int minSysMem, int minGPUMem )
	{
		//check device family
		if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
		{
			if( UnityEngine.SystemInfo.deviceModel.Contains("iPhone3") )
			{
				m_lowGPUDevice = true;
				m_lowCPUDevice = true;
			}
		}
		else if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
		{
			if( UnityEngine.SystemInfo.deviceModel.Contains("Amazon") )
			{
				m_isKindle = true;
				m_lowMemDevice = true;//don't crash on save
			}
		}


		//check for known classes of devices that have low specs
		//GPU
		if( UnityEngine.SystemInfo.graphicsMemorySize <= 200 )
		{ 
			// The second test uses system memory divided by 8, e.g. 1600 MB gives 200 and sets the
			// flag, while 2048 MB gives 256 and does not.
			if( ( UnityEngine.SystemInfo.systemMemorySize / 8 ) <= 200 ) //tablets
			{ 
				m_lowGPUDevice = true;
			}
		}

		// Both memory minimums compare with strict less-than, so a value equal to the minimum
		// passes.
		if( UnityEngine.SystemInfo.graphicsMemorySize < minGPUMem )
			m_meetsMinspec = false;

		//mem
		if( UnityEngine.SystemInfo.systemMemorySize <= 1000 )
		{
			m_lowMemDevice = true;
		}

		if( UnityEngine.SystemInfo.systemMemorySize < minSysMem )
			m_meetsMinspec = false;

		//cpu
		if( UnityEngine.SystemInfo.processorCount == 1 )
		{
			m_lowCPUDevice = true;
		}


		//check for specific configurations 
		if( UnityEngine.SystemInfo.graphicsDeviceVendor.Contains("Qualcomm") )
		{ 
			bool reduceSpecs = false;
			if( UnityEngine.SystemInfo.deviceModel.Contains("HTC One") )
			{ 
				if( UnityEngine.SystemInfo.graphicsMemorySize < 250 ) 
				{
					reduceSpecs = true;
				}
			}

			if( UnityEngine.SystemInfo.deviceModel.Contains("C6903") || UnityEngine.SystemInfo.deviceModel.Contains("C6603"))
			{
				//xperia Z and Z Ultra, uses N2 engine while not knowing it and has low mem
				reduceSpecs = true;
			}


			if( reduceSpecs )
			{ 
				m_lowGPUDevice = true;
				m_lowMemDevice = true;
			}
			
			
			string devName = UnityEngine.SystemInfo.graphicsDeviceName;
			string key = "Adreno (TM)";
			if( devName.Contains( key ) )
			{
				int gpuModel = -1;
				// Keeps the text after the key, e.g. " 320"; int.TryParse allows the leading
				// space, so this gives 320, which is not below 300.
				devName = devName.Substring( key.Length );
				if( !int.TryParse(devName, out gpuModel) )
					gpuModel = -1;
				if( gpuModel != -1 )
				{
      		    	if( gpuModel < 300 ) //older than snapdragon 300, this catches SGL(2xx) and low end 3xx
      		    	{
						m_lowGPUDevice = true;
					}
				}
			}
		}//end if qualcomm specific configs

		
		if( UnityEngine.SystemInfo.graphicsDeviceVendor.Contains("NVIDIA") )
		{
			string devName = UnityEngine.SystemInfo.graphicsDeviceName;
			string key = "NVIDIA Tegra";

			if( devName.Contains( key ) )
			{	//tegra
				m_isTegra = true;
				
				//get device model
				int tegraModel = 0;
				devName = devName.Substring( key.Length );
				// On failed parsing tegraModel stays 0, which sends control to the memory fallback
				// below.
				int.TryParse(devName, out tegraModel);
				if( tegraModel > 0 )//0, tegra 1, 1-2tegra2, 3tegra3, 4wayne, 5logan //else deviceID < 1800 tegra2
				{
					if( tegraModel < 3 ) //tegra 2, tegra 1
					{ 
						m_lowGPUDevice = true;
					}
					else
						m_meetsMinspec = true;
				}
				else
				{ //check gpu mem for now
					// Same comparison as the earlier minimum check, but here a shortfall marks the
					// GPU as low rather than failing the minimum.
					if( UnityEngine.SystemInfo.graphicsMemorySize < minGPUMem ) 
						m_lowGPUDevice = true;
					else
						m_meetsMinspec = true;

				}
			}
		}

		if( UnityEngine.SystemInfo.graphicsDeviceVendor.Contains("Imagination") )
		{
			string devName = UnityEngine.SystemInfo.graphicsDeviceName;
			string key = "PowerVR SGX";
			if( devName.Contains( key ) )
			{
				int gpuModel = -1;
				devName = devName.Substring( key.Length );	
				if( !int.TryParse(devName, out gpuModel) )
					gpuModel = -1;
				if( gpuModel != -1 )
				{
					// This check comes after the other GPU checks, so a model above 540 clears
					// m_lowGPUDevice even if an earlier test set it.
					if( gpuModel <= 540 )	//see: http://docs.unity3d.com/Documentation/ScriptReference/SystemInfo-graphicsDeviceName.html
						m_lowGPUDevice = true; //for ex, ios lowest androids limps on
					else
						m_lowGPUDevice = false;
				}
			}
		}


		m_lowEndDevice = m_lowGPUDevice || m_lowCPUDevice || m_lowMemDevice;

		//set overall low end device state
		//print to log
		if( m_lowMemDevice ) 	DBG.Log("Found Low Mem device", DBG.LogSeverity.INFO, DBG.Category.System);
		if( m_lowCPUDevice ) 	DBG.Log("Found Low CPU device", DBG.LogSeverity.INFO, DBG.Category.System);
		if( m_lowGPUDevice ) 	DBG.Log("Found Low GPU device", DBG.LogSeverity.INFO, DBG.Category.System);
		if( m_isKindle ) 		DBG.Log("Found Kindle device", DBG.LogSeverity.INFO, DBG.Category.System);
		if( m_lowEndDevice )	DBG.Log("Found low-end device", DBG.LogSeverity.INFO, DBG.Category.System);
		DBG.Log( 	"SystemInfo\n" +
					"DeviceModel=" + UnityEngine.SystemInfo.deviceModel + "\n" +
					"DeviceName=" + UnityEngine.SystemInfo.deviceName + "\n" +
					"DeviceType=" + UnityEngine.SystemInfo.deviceType + "\n" +		
					"SysMem=" + UnityEngine.SystemInfo.systemMemorySize + "\n" +
		
					"GPUDeviceID=" + UnityEngine.SystemInfo.graphicsDeviceID  + "\n" +
					"GPUName=" + UnityEngine.SystemInfo.graphicsDeviceName + "\n" +
					"GPUVendor=" + UnityEngine.SystemInfo.graphicsDeviceVendor + "\n" +
					"GPUVersion=" + UnityEngine.SystemInfo.graphicsDeviceVersion + "\n" +
					"GPUMem=" + UnityEngine.SystemInfo.graphicsMemorySize + "\n" +
					"GPUShaderLevel=" + UnityEngine.SystemInfo.graphicsShaderLevel + "\n" +
					"GPUMaxTex=" + UnityEngine.SystemInfo.maxTextureSize
					,DBG.LogSeverity.INFO, DBG.Category.System);


		// Picks the compression format last, after logging; it does not depend on the low-end
		// flags.
		SetDeviceCompressionInternal();
	}
		
	public static void Update()
	{
		//fps tracker
		WinMgr winMgr = WinMgr.GetInstance();

		bool isLoadingWinActive = winMgr.IsLoadingWinActive();
		bool isLoadingGlobeWinActive = winMgr.IsLoadingGlobeWinActive();

		// Frames are only counted once the world has finished populating and neither loading
		// window is open, so loading time does not drag the average down.
		if( GlobalVars.isWorldFinishedPopulating &&  !isLoadingWinActive  && !isLoadingGlobeWinActive && UnityEngine.Time.deltaTime < ( UnityEngine.Time.deltaTime * 4 ) )
		{
			++m_numFrames;
			m_curTime += UnityEngine.Time.deltaTime;

			if( m_numFrames >= FRAMES_TO_AVERAGE )
			{
				// Average over the batch, e.g. 30 frames over 0.5 s gives 60 fps; counters then
				// reset so each batch is measured on its own.
				m_fps = ( ( float ) m_numFrames ) / m_curTime;
				
				m_curTime = 0;
				m_numFrames = 0;
			}
		}
	}
	
	public static float GetFPS()
	{
		// Until the first full batch of 30 counted frames, callers get 60 rather than -1.
		if( m_fps == -1 )
			return 60; //if not sampled before, assume passing case

		return m_fps;
	}
	
	/// <summary>
	/// Values are only meaningful after Init; before it the three low flags read false and
	/// meetsMinspec reads true.
	/// </summary>
	public static void GetLowEndDeviceState( out bool isLowMem, out bool isLowCPU, out bool isLowGPU, out bool meetsMinspec )
	{
		isLowMem = m_lowMemDevice;
		isLowCPU = m_lowCPUDevice;
		isLowGPU = m_lowGPUDevice;
        meetsMinspec = m_meetsMinspec;
	}

	public static bool IsLowEndDevice()
	{
		return m_lowEndDevice;
	}
		
	public static CompressionType GetDeviceCompression()
	{
		return m_compressionType;
	}
	
	/// <summary>
	/// Low-end devices get the SD bundles, the rest HD.
	/// </summary>
	public static BundleUtil.Quality GetAssetQuality()
	{
		return m_lowEndDevice ? BundleUtil.Quality.SD : BundleUtil.Quality.HD;
	}
	
	public static bool IsKindle() { return m_isKindle; }
	public static bool IsTegra() { return m_isTegra; }

	private static void SetDeviceCompressionInternal()
	{					
		if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
		{	//intel atom dont have ETC1 variations
			// This vendor test runs before the native call, so matching Android devices never call
			// into the native library.
			if(UnityEngine.SystemInfo.graphicsDeviceVendor.Contains("Intel"))
			{
				m_compressionType = CompressionType.DXT;
				return;
			}
			m_compressionType = (CompressionType)GetCompressionType();	//could return negative if dll code does something we don't expect
			return;
        }
		// Every platform other than Android, iOS included, falls through to DXT.
		m_compressionType = CompressionType.DXT;
	}
}
