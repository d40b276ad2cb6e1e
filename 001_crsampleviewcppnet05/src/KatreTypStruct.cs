/*
 * Stands for a 104-byte native value with no managed fields; copying and destroying it go through
 * Module1's matching routines.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size reserves all 104 bytes even though no fields are declared.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 104)]
[NativeCppClass]
internal struct KatreTypStruct
{
	[SpecialName]
	public unsafe static void MarshalCopy(KatreTypStruct* destination, KatreTypStruct* source)
	{
		Module1.CopyKatreTypStruct(destination, source);
	}

	[SpecialName]
	public unsafe static void MarshalDestroy(KatreTypStruct* value)
	{
		Module1.DestroyKatreTypStruct(value);
	}
}
