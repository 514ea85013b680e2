/*
 * Forwards store button events to the PurchaseHandler singleton.
 */
using UnityEngine;

public class IAPStoreController : MonoBehaviour {

	public void OnBuyCoins(int amount)
	{
		PurchaseHandler.Instance.BuyCoins(amount);
	}

	public void OnDisableAds()
	{
		PurchaseHandler.Instance.BuyNoAds();
	}
}
