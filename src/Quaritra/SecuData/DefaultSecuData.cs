/*
 * Keeps int, long, short and float values behind a long handle from a lazily resolved platform
 * object, so the value is held by the platform and not in a managed field. The base constructor
 * asks the platform for a handle of a given data kind, and each subclass forwards its get, set,
 * add and subtract calls with that handle. The integer wrappers use U_NORMAL and the long-based
 * calls, while the float wrapper uses U_FLOAT and the Float calls. ReleaseData and Dispose both
 * give the handle back to the platform.
 */
using UnityEngine;
using Quaritra.Internal;
using Quaritra.Internal.Platform;

namespace Quaritra.SecuData
{
  public abstract class QuaritraSecuData<T>
  {
    /// <summary>
    /// Dispose compares the handle against this value to decide whether there is anything to
    /// release.
    /// </summary>
    protected const int INVALID_SECU_KEY = 0;

    /// <summary>
    /// Handle returned by the platform for this instance and passed to every data call; the
    /// parameterless constructor leaves it at zero.
    /// </summary>
    protected long m_shandle = 0;

    #region abstract function
    /// <summary>
    /// Set, Add and Sub return whatever bool the platform call reports for the operation.
    /// </summary>
    public abstract T GetData();
    public abstract bool SetData(T data);
    public abstract bool AddData(T data);
    public abstract bool SubData(T data);
    #endregion

    /// <summary>
    /// Creates no platform handle, so m_shandle stays zero; none of the wrappers in this file chain
    /// to it.
    /// </summary>
    protected QuaritraSecuData()
    {
    }

    protected QuaritraSecuData(EUnityDataType eUnityDataType)
    {
      // The first construction of any wrapper also triggers the platform lookup through
      // PlatformImpl.
      m_shandle = PlatformImpl.CreateSecuDataType(eUnityDataType);
    }

    public void ReleaseData()
    {
      // The handle is passed without a zero check; resetting it afterwards makes a later Dispose
      // skip the release.
      PlatformImpl.ReleaseSecuDataType(m_shandle);
      m_shandle = 0;
    }

    protected void Dispose()
    {
      // Unlike ReleaseData, this leaves m_shandle unchanged after releasing.
      if (m_shandle != INVALID_SECU_KEY)
      {
        PlatformImpl.ReleaseSecuDataType(m_shandle);
      }
    }

    #region platform implementation
    private static IPlatform platform = null;
    /// <summary>
    /// Resolved lazily on first use and shared by every QuaritraSecuData instance; if the loaded
    /// platform is not an IPlatform, this stays null and is looked up again on the next access.
    /// </summary>
    protected static IPlatform PlatformImpl
    {
      get
      {
        if (platform == null)
        {
          platform = PlatformLoader.GetTargetPlatform() as IPlatform;
        }

        return platform;
      }
    }
    #endregion
  }

  public class QuaritraInt : QuaritraSecuData<int>
  {
    public QuaritraInt()
      : base(EUnityDataType.U_NORMAL)
    {
    }

    public QuaritraInt(int data)
    : base(EUnityDataType.U_NORMAL)
    {
      // Runs after the base constructor has created the handle, so the initial value is written
      // into that handle.
      SetData(data);
    }

    public override int GetData()
    {
      // The platform returns a long, and the cast keeps only the low 32 bits, e.g. 4294967297
      // (2^32 + 1) comes back as 1.
      return (int)QuaritraSecuData<int>.PlatformImpl.GetSecuDataType(m_shandle);
    }

    public override bool SetData(int data)
    {
      // The int widens implicitly to the long the platform call takes.
      return QuaritraSecuData<int>.PlatformImpl.SetSecuDataType(m_shandle, data);
    }

    public override bool AddData(int data)
    {
      return QuaritraSecuData<int>.PlatformImpl.AddSecuDataType(m_shandle, data);
    }

    public override bool SubData(int data)
    {
      return QuaritraSecuData<int>.PlatformImpl.SubSecuDataType(m_shandle, data);
    }
  }

  public class QuaritraInt64 : QuaritraSecuData<long>
  {
    public QuaritraInt64()
      : base(EUnityDataType.U_NORMAL)
    {
    }

    public QuaritraInt64(long data)
      : base(EUnityDataType.U_NORMAL)
    {
      SetData(data);
    }

    public override long GetData()
    {
      // Returns the platform's long unchanged, so no narrowing happens here.
      return QuaritraSecuData<long>.PlatformImpl.GetSecuDataType(m_shandle);
    }

    public override bool SetData(long data)
    {
      return QuaritraSecuData<long>.PlatformImpl.SetSecuDataType(m_shandle, data);
    }

    public override bool AddData(long data)
    {
      return QuaritraSecuData<long>.PlatformImpl.AddSecuDataType(m_shandle, data);
    }

    public override bool SubData(long data)
    {
      return QuaritraSecuData<long>.PlatformImpl.SubSecuDataType(m_shandle, data);
    }
  }

  public class QuaritraShort : QuaritraSecuData<short>
  {
    public QuaritraShort()
      : base(EUnityDataType.U_NORMAL)
    {
    }

    public QuaritraShort(short data)
    : base(EUnityDataType.U_NORMAL)
    {
      SetData(data);
    }

    public override short GetData()
    {
      // Same narrowing as QuaritraInt: only the low 16 bits of the stored long survive the cast.
      return (short)QuaritraSecuData<short>.PlatformImpl.GetSecuDataType(m_shandle);
    }

    public override bool SetData(short data)
    {
      // The short widens implicitly to the long parameter.
      return QuaritraSecuData<short>.PlatformImpl.SetSecuDataType(m_shandle, data);
    }

    public override bool AddData(short data)
    {
      return QuaritraSecuData<short>.PlatformImpl.AddSecuDataType(m_shandle, data);
    }

    public override bool SubData(short data)
    {
      return QuaritraSecuData<short>.PlatformImpl.SubSecuDataType(m_shandle, data);
    }
  }

  public class QuaritraFloat : QuaritraSecuData<float>
  {
    /// <summary>
    /// U_FLOAT selects the float kind, which the ...Float platform calls below operate on.
    /// </summary>
    public QuaritraFloat()
      : base(EUnityDataType.U_FLOAT)
    {
    }

    public QuaritraFloat(float data)
    : base(EUnityDataType.U_FLOAT)
    {
      SetData(data);
    }

    public override float GetData()
    {
      return QuaritraSecuData<float>.PlatformImpl.GetSecuDataTypeFloat(m_shandle);
    }

    public override bool SetData(float data)
    {
      return QuaritraSecuData<float>.PlatformImpl.SetSecuDataTypeFloat(m_shandle, data);
    }

    public override bool AddData(float data)
    {
      return QuaritraSecuData<float>.PlatformImpl.AddSecuDataTypeFloat(m_shandle, data);
    }

    public override bool SubData(float data)
    {
      return QuaritraSecuData<float>.PlatformImpl.SubSecuDataTypeFloat(m_shandle, data);
    }
  }
}
