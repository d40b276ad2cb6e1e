/*
 * Stands for a 32-byte native value with no managed fields; copying and destroying it are handed
 * to Module1's matching routines through pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size reserves all 32 bytes even though no fields are declared.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct StatistikuppdatTypStruct
{
	[SpecialName]
	public unsafe static void MarshalCopy(StatistikuppdatTypStruct* destination, StatistikuppdatTypStruct* source)
	{
		Module1.CopyStatistikuppdatTypStruct(destination, source);
	}

	[SpecialName]
	public unsafe static void MarshalDestroy(StatistikuppdatTypStruct* value)
	{
		Module1.DestroyStatistikuppdatTypStruct(value);
	}
}
