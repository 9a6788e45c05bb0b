/*
 * Holds a plain, serializable copy of the create-file callback arguments and can rebuild an
 * argument object from it. The object constructor copies each value out of live arguments. ToArgs
 * goes the other way, using public setters where the code has them and TestHelper reflection for
 * the rest.
 */
namespace DriveV4.Core;

using callback.OBSARIOConnect;

public  abstract class EventArgsParameters
{
}

public class OBSARIOCreateFileEventArgsParameters
{
	/// <summary>
	/// JSON deserialization uses this, because the type also has another constructor.
	/// </summary>
	public OBSARIOCreateFileEventArgsParameters() {}

	/// <summary>
	/// Takes object so EndEvent can pass the untyped after value; anything but
	/// OBSARIOCreateFileEventArgs throws InvalidCastException.
	/// </summary>
	public OBSARIOCreateFileEventArgsParameters(object obj)
	{
		var e = (OBSARIOCreateFileEventArgs)obj;
		this.Attributes = e.Attributes;
		this.DesiredAccess = e.DesiredAccess;
		this.FileContext = e.FileContext;
		this.FileInfo = e.FileInfo;
		this.FileName = e.FileName;
		this.HandleContext = e.HandleContext;
		this.HandleInfo = e.HandleInfo;
		this.NTCreateDisposition = e.NTCreateDisposition;
		this.NTDesiredAccess = e.NTDesiredAccess;
		this.ResultCode = e.ResultCode;
		this.ShareMode = e.ShareMode;
	}

	public int Attributes { get; set; }
	public int DesiredAccess { get; set; }
	public IntPtr FileContext { get; set; }
	public long FileInfo { get; set; }
	public string FileName { get; set; }
	public IntPtr HandleContext { get; set; }
	public long HandleInfo { get; set; }
	public int NTCreateDisposition { get; set; }
	public int NTDesiredAccess { get; set; }
	public int ResultCode { get; set; }
	public int ShareMode { get; set; }

	/// <summary>
	/// Fields are written by their exact private names, such as "_FileName", and a name the
	/// argument type lacks makes SetPrivateField throw NullReferenceException. FileContext,
	/// HandleContext and ResultCode are set through their properties instead.
	/// </summary>
	public OBSARIOCreateFileEventArgs ToArgs()
	{
		var e = new OBSARIOCreateFileEventArgs();
		TestHelper.SetPrivateField<OBSARIOCreateFileEventArgs>(e, "_Attributes", this.Attributes);
		TestHelper.SetPrivateField<OBSARIOCreateFileEventArgs>(e, "_DesiredAccess", this.DesiredAccess);
		e.FileContext = this.FileContext;
		TestHelper.SetPrivateField<OBSARIOCreateFileEventArgs>(e, "_FileInfo", this.FileInfo);
		TestHelper.SetPrivateField<OBSARIOCreateFileEventArgs>(e, "_FileName", this.FileName);
		e.HandleContext = this.HandleContext;
		TestHelper.SetPrivateField<OBSARIOCreateFileEventArgs>(e, "_HandleInfo", this.HandleInfo);
		TestHelper.SetPrivateField<OBSARIOCreateFileEventArgs>(e, "_NTCreateDisposition", this.NTCreateDisposition);
		TestHelper.SetPrivateField<OBSARIOCreateFileEventArgs>(e, "_NTDesiredAccess", this.NTDesiredAccess);
		e.ResultCode = this.ResultCode;
		TestHelper.SetPrivateField<OBSARIOCreateFileEventArgs>(e, "_ShareMode", this.ShareMode);
		return e;
	}
}
