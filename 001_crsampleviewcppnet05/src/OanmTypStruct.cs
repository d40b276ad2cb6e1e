/*
 * Stands for a 24-byte native value with no managed fields; copying and destroying it go through
 * Module1's matching routines.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size reserves all 24 bytes even though no fields are declared.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct OanmTypStruct
{
	[SpecialName]
	public unsafe static void MarshalCopy(OanmTypStruct* destination, OanmTypStruct* source)
	{
		Module1.CopyOanmTypStruct(destination, source);
	}

	[SpecialName]
	public unsafe static void MarshalDestroy(OanmTypStruct* value)
	{
		Module1.DestroyOanmTypStruct(value);
	}
}
