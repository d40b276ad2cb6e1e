/// <summary>
/// The copy and destroy helpers of the native value types: copy copies the value from source to
/// destination, destroy clears the value.
/// </summary>
internal static class Module1
{
	/// <summary>
	/// Assigning through the pointers copies every field of the struct in one step, so any
	/// reference-typed fields end up shared rather than cloned. Both pointers must point at valid
	/// storage, and equal pointers leave the value unchanged.
	/// </summary>
	internal unsafe static void CopyEpostTypStruct(EpostTypStruct* destination, EpostTypStruct* source)
	{
		*destination = *source;
	}

	/// <summary>
	/// Writing default sets every field to zero, false or null, the same state as a struct that was
	/// never assigned.
	/// </summary>
	internal unsafe static void DestroyEpostTypStruct(EpostTypStruct* value)
	{
		*value = default(EpostTypStruct);
	}

	/// <summary>
	/// Like each Copy method here, this overwrites the whole destination, so nothing it held before
	/// survives.
	/// </summary>
	internal unsafe static void CopyKatreTypStruct(KatreTypStruct* destination, KatreTypStruct* source)
	{
		*destination = *source;
	}

	/// <summary>
	/// Like each Destroy method here, the storage behind the pointer stays allocated and only its
	/// contents are reset.
	/// </summary>
	internal unsafe static void DestroyKatreTypStruct(KatreTypStruct* value)
	{
		*value = default(KatreTypStruct);
	}

	internal unsafe static void CopyOanmTypStruct(OanmTypStruct* destination, OanmTypStruct* source)
	{
		*destination = *source;
	}

	internal unsafe static void DestroyOanmTypStruct(OanmTypStruct* value)
	{
		*value = default(OanmTypStruct);
	}

	internal unsafe static void CopySTCExtraTypStruct(STCExtraTypStruct* destination, STCExtraTypStruct* source)
	{
		*destination = *source;
	}

	internal unsafe static void DestroySTCExtraTypStruct(STCExtraTypStruct* value)
	{
		*value = default(STCExtraTypStruct);
	}

	internal unsafe static void CopyStatistikuppdatTypStruct(StatistikuppdatTypStruct* destination, StatistikuppdatTypStruct* source)
	{
		*destination = *source;
	}

	internal unsafe static void DestroyStatistikuppdatTypStruct(StatistikuppdatTypStruct* value)
	{
		*value = default(StatistikuppdatTypStruct);
	}

	internal unsafe static void CopyTransactions(Transactions* destination, Transactions* source)
	{
		*destination = *source;
	}

	internal unsafe static void DestroyTransactions(Transactions* value)
	{
		*value = default(Transactions);
	}

	internal unsafe static void CopyXMLTransactions(XMLTransactions* destination, XMLTransactions* source)
	{
		*destination = *source;
	}

	internal unsafe static void DestroyXMLTransactions(XMLTransactions* value)
	{
		*value = default(XMLTransactions);
	}
}
