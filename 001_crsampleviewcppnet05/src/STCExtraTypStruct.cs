/*
 * Stands for a 24-byte native value with no managed fields; copying and destroying it are handed
 * to Module1's matching routines.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size reserves all 24 bytes even though no fields are declared.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct STCExtraTypStruct
{
	[SpecialName]
	public unsafe static void MarshalCopy(STCExtraTypStruct* destination, STCExtraTypStruct* source)
	{
		Module1.CopySTCExtraTypStruct(destination, source);
	}

	[SpecialName]
	public unsafe static void MarshalDestroy(STCExtraTypStruct* value)
	{
		Module1.DestroySTCExtraTypStruct(value);
	}
}
