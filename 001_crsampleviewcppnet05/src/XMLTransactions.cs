/*
 * Stands for a 128-byte native value with no managed fields; copying and destroying it go through
 * Module1's matching routines.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 128)]
[UnsafeValueType]
[NativeCppClass]
internal struct XMLTransactions
{
	[SpecialName]
	public unsafe static void MarshalCopy(XMLTransactions* destination, XMLTransactions* source)
	{
		Module1.CopyXMLTransactions(destination, source);
	}

	[SpecialName]
	public unsafe static void MarshalDestroy(XMLTransactions* value)
	{
		Module1.DestroyXMLTransactions(value);
	}
}
