/// <summary>
/// The copy and destroy helpers of the native value types: copy copies the value from source to
/// destination, destroy clears the value.
/// </summary>
internal static class Module1
{
	internal unsafe static void bmxy(EpostTypStruct* destination, EpostTypStruct* source)
	{
		*destination = *source;
	}

	internal unsafe static void bmxz(EpostTypStruct* value)
	{
		*value = default(EpostTypStruct);
	}

	internal unsafe static void bhws(KatreTypStruct* destination, KatreTypStruct* source)
	{
		*destination = *source;
	}

	internal unsafe static void bhwt(KatreTypStruct* value)
	{
		*value = default(KatreTypStruct);
	}

	internal unsafe static void bhwp(OanmTypStruct* destination, OanmTypStruct* source)
	{
		*destination = *source;
	}

	internal unsafe static void bhwq(OanmTypStruct* value)
	{
		*value = default(OanmTypStruct);
	}

	internal unsafe static void bmxu(STCExtraTypStruct* destination, STCExtraTypStruct* source)
	{
		*destination = *source;
	}

	internal unsafe static void bmxv(STCExtraTypStruct* value)
	{
		*value = default(STCExtraTypStruct);
	}

	internal unsafe static void bmxj(StatistikuppdatTypStruct* destination, StatistikuppdatTypStruct* source)
	{
		*destination = *source;
	}

	internal unsafe static void bmxk(StatistikuppdatTypStruct* value)
	{
		*value = default(StatistikuppdatTypStruct);
	}

	internal unsafe static void bmhf(Transactions* destination, Transactions* source)
	{
		*destination = *source;
	}

	internal unsafe static void bmya(Transactions* value)
	{
		*value = default(Transactions);
	}

	internal unsafe static void bmhi(XMLTransactions* destination, XMLTransactions* source)
	{
		*destination = *source;
	}

	internal unsafe static void bmyb(XMLTransactions* value)
	{
		*value = default(XMLTransactions);
	}
}
