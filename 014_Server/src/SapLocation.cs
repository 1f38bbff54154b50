/*
 * Mirrors a 44-byte native location record, with copying and destruction delegated to native
 * calls, and ImgAcq destroys its stack instance after creating the acquisition.
 */
using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size=44), DebugInfoInPDB, NativeCppClass, MiscellaneousBits(64), UnsafeValueType]
internal struct SapLocation
{
	// member functions
	[SpecialName]
	public static unsafe void __ctor(SapLocation* _this, SapLocation* source)
	{
		Module1.SapLocationCopy(_this, source);
	}

	[SpecialName]
	public static unsafe void __dtor(SapLocation* _this)
	{
		Module1.SapLocationDestroy(_this);
	}
}
