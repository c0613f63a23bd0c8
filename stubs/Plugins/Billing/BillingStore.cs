// Stand-in for the app store's in-app billing: every purchase and restore answers unpaid; only a test's own SetPaying(true) makes it pay.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class BillingStore
{
	static bool paying;
	static readonly List<string> owned = new List<string>();

	// Test hook: while on, purchases are confirmed as paid and restores return what was bought.
	public static void SetPaying(bool pay)
	{
		paying = pay;
	}

	// Answers onResult(productId, paid). A paid product that is not consumable stays owned, so a restore
	// can return it.
	public static void Purchase(string productId, bool consumable, Action<string, bool> onResult)
	{
		bool paid = paying;
		if (paid && !consumable && !owned.Contains(productId))
		{
			owned.Add(productId);
		}
		Debug.Log("Billing: purchase " + productId + " -> " + (paid ? "paid" : "unpaid"));
		if (onResult != null)
		{
			onResult(productId, paid);
		}
	}

	// Answers onRestored with the owned products; nothing unless a test has made the store pay.
	public static void Restore(Action<string[]> onRestored)
	{
		string[] restored = paying ? owned.ToArray() : new string[0];
		Debug.Log("Billing: restore -> " + restored.Length + " product(s)");
		if (onRestored != null)
		{
			onRestored(restored);
		}
	}
}
