/*
 * Mirrors a 28-byte native transfer-parameter record whose only shown operation, destruction, goes
 * to a native call.
 */
using Microsoft.VisualC;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size=28), MiscellaneousBits(64), NativeCppClass, DebugInfoInPDB]
internal struct SapXferParams
{
	// Methods
	[SpecialName]
	public static unsafe void __dtor(SapXferParams* _this)
	{
		Module1.SapXferParamsDestroy(_this);
	}
}
