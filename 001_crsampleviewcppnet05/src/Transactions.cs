/*
 * Stands for a 128-byte native value with no managed fields; copying and destroying it go through
 * Module1's matching routines.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 128)]
[UnsafeValueType]
[NativeCppClass]
internal struct Transactions
{
	[SpecialName]
	public unsafe static void MarshalCopy(Transactions* destination, Transactions* source)
	{
		Module1.CopyTransactions(destination, source);
	}

	[SpecialName]
	public unsafe static void MarshalDestroy(Transactions* value)
	{
		Module1.DestroyTransactions(value);
	}
}
