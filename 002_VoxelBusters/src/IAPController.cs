/*
 * Wraps Unity IAP as a plain store listener. Constructing it registers three consumable products
 * and starts initialization, which later calls OnInitialized to keep the store controller and fire
 * the static initalized hook. Each completed purchase is passed by product id to the static
 * iapPurchase hook and acknowledged at once. Price lookups and purchases go through the kept
 * controller, so they depend on initialization having finished.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPController : IStoreListener
{
	public static IAPController instance;

	private IStoreController controller;
	private IExtensionProvider extensions;
	public PurchaseCallback currentPurchaseCallback;
	private EventDelegate purchasesRequestEventDelegate;

	public delegate void PurchaseCallback();
	public delegate void IAPPurchase(string productIdentifier);
	public static IAPPurchase iapPurchase;
	public delegate void Initialized();
	public static Initialized initalized;

	/// <summary>
	/// The class is not a MonoBehaviour, so it is built with new, and the last one built becomes
	/// the static instance.
	/// </summary>
	public IAPController()
	{
		instance = this;

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		builder.AddProduct("qs.tfh.diamonds_small", ProductType.Consumable);
		builder.AddProduct("qs.tfh.diamonds_medium", ProductType.Consumable);
		builder.AddProduct("qs.tfh.diamonds_large", ProductType.Consumable);
		
		UnityPurchasing.Initialize(this, builder);
		
		Debug.Log("Initializing UnityPurchasing");	
	}

	public void OnInitialized(IStoreController newController, IExtensionProvider newExtensions)
	{
		Debug.Log("UnityPurchasing initialized!");
		
		this.controller = newController;
		this.extensions = newExtensions;

		if (initalized != null)
		{
			initalized();
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("UnityPurchasing initialization failed: " + error);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		if (iapPurchase != null)
		{
			iapPurchase(e.purchasedProduct.definition.id);
		}

		// Complete tells the store the purchase is finished even when no iapPurchase listener is
		// set.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
	}

	public string GetLocalPrice(string productIdentifier)
	{
		Debug.Log("Getting IAP local price for: " + productIdentifier);
		
		// Before initialization, or for an id not among the products, the method falls through to
		// the N/A result.
		if (controller != null) {
			Product[] products = controller.products.all;
			foreach (var product in products) {
				if (product.definition.id == productIdentifier) {
					return product.metadata.localizedPriceString;
				}
			}
		}
		
		Debug.Log("Could not get local price for IAP: " + productIdentifier);
		
		return "N/A";
	}

	public void BuyProduct(string productIdentifier)
	{
		Debug.Log("Buying product: " + productIdentifier);
		
		// The controller is set only in OnInitialized, so this call depends on initialization
		// having run first.
		controller.InitiatePurchase(productIdentifier);
	}
}
