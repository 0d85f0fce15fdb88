// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in that initialises with the products it is given and answers every purchase unpaid, unless a test's own call set UnityPurchasing.TestPayNext.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule { }
	public abstract class AbstractPurchasingModule : IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
	using UnityEngine.Purchasing.Extension;

	public enum AppStore { GooglePlay, AppleAppStore }
	public enum ProductType { Consumable }
	public enum InitializationFailureReason { PurchasingUnavailable }
	public enum PurchaseFailureReason { PaymentDeclined }
	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IExtensionProvider { }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public class StandardPurchasingModule : AbstractPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	// Store ids of one product, each with the stores it is sold on.
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly List<KeyValuePair<string, string>> _ids = new List<KeyValuePair<string, string>>();
		public void Add(string id, params string[] stores)
		{
			foreach (string s in stores)
				_ids.Add(new KeyValuePair<string, string>(s, id));
		}
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return _ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> _products = new List<Product>();
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// This desktop stand-in is none of the stores named in storeIDs, so the product's own id is its store id.
			_products.Add(new Product(new ProductDefinition(id, id)));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
	}

	public class ProductMetadata
	{
		// No store answers with a price here.
		public string localizedPriceString { get { return "-"; } }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Always true here; in Unity IAP it follows what the store reports for the product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
		internal Product(ProductDefinition d) { definition = d; metadata = new ProductMetadata(); }
	}

	public class ProductCollection
	{
		readonly List<Product> _all;
		internal ProductCollection(List<Product> all) { _all = all; }
		public Product WithID(string id) { return _all.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
	}

	public abstract class UnityPurchasing
	{
		// Stand-in only: a test sets it to make the next purchase paid; one purchase consumes it.
		public static bool TestPayNext;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			// Calls back at once, inside this call, and never with OnInitializeFailed; Unity IAP
			// answers after the store replies.
			listener.OnInitialized(new Controller(listener, builder._products), new Extensions());
		}

		class Extensions : IExtensionProvider { }

		class Controller : IStoreController
		{
			readonly IStoreListener _listener;
			public ProductCollection products { get; private set; }
			public Controller(IStoreListener listener, List<Product> all) { _listener = listener; products = new ProductCollection(all); }

			public void InitiatePurchase(Product product)
			{
				if (!TestPayNext)
				{
					_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				TestPayNext = false;
				string tx = Guid.NewGuid().ToString("N");
				// Payload here holds the store id of the product, not a store's receipt data.
				product.receipt = MiniJSON.Json.Serialize(new Dictionary<string, object> {
					{ "Store", "TestStore" }, { "TransactionID", tx }, { "Payload", product.definition.storeSpecificId } });
				// The returned result is ignored, so a Pending answer is not delivered again as
				// Unity IAP would on a later start.
				_listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
		}
	}
}
