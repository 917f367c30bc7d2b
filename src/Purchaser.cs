using UnityEngine;
using AppStore;

/// <summary>
/// Buys products through the store and hands each paid one to the Controller: "full.version.gun",
/// or a gun whose id starts with its index ("3.gun"). A declined purchase changes nothing.
/// </summary>
public class Purchaser : MonoBehaviour {

	private Controller controller;

	void Awake() {
		controller = GameObject.Find("Controller").GetComponent<Controller>();
	}

	public void BuyProductID(string productId) {
		print("buy " + productId);
		Store.Buy(productId, OnPurchase);
	}

	private void OnPurchase(string productId, bool paid) {
		if (!paid) {
			Debug.Log("purchase declined: " + productId);
		}
		else if (productId == "full.version.gun") {
			controller.boughtFullVersion();
		}
		else {
			controller.boughtGun(productId);
		}
	}
}
