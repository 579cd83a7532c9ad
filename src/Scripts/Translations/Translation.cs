/*
 * Holds localized format strings where {0} takes a count.
 */
using UnityEngine;
using Stores;

public class Translations : MonoBehaviour {
	public MultiLang PurchasedCount = new MultiLang() {
		English = "{0} purchased"
	};
	public MultiLang BuiltCount = new MultiLang() {
		English = "{0} built"
	};
}
