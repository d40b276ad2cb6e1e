/*
 * Stands for a 16-byte native value with no managed fields; copying and destroying it go through
 * Module1's matching routines.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size reserves all 16 bytes even though no fields are declared.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct EpostTypStruct
{
	[SpecialName]
	public unsafe static void MarshalCopy(EpostTypStruct* destination, EpostTypStruct* source)
	{
		Module1.CopyEpostTypStruct(destination, source);
	}

	[SpecialName]
	public unsafe static void MarshalDestroy(EpostTypStruct* value)
	{
		Module1.DestroyEpostTypStruct(value);
	}
}
