// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers UNPAID - products without receipts, every purchase fails.
// Test switches (static, only tests set them; nothing else is kept between scene resets):
//   StoreStandIn.Paid = true       -> InitiatePurchase gives the product a receipt and calls ProcessPurchase.
//   StoreStandIn.Reachable = false -> UnityPurchasing.Initialize calls OnInitializeFailed(PurchasingUnavailable).
//   StoreStandIn.Reset()           -> back to the defaults (Paid false, Reachable true).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Purchasing
{
	public static class StoreStandIn
	{
		public static bool Paid = false;
		public static bool Reachable = true;
		public const string Price = "$0.99";

		public static void Reset() { Paid = false; Reachable = true; }
	}

	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public class ProductDefinition
	{
		public string id { get; }
		public ProductDefinition(string id) { this.id = id; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; }
		public ProductMetadata(string localizedPriceString) { this.localizedPriceString = localizedPriceString; }
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
	}

	public class ProductCollection
	{
		readonly List<Product> all;
		internal ProductCollection(List<Product> all) { this.all = all; }

		public Product WithID(string id) { return all.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }
		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			// The product type is dropped in this stub, so every product behaves alike here,
			// unlike Unity IAP, which keeps the type in the product definition.
			definitions.Add(new ProductDefinition(id));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		// Answers at once: each call builds fresh products, none with a receipt.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (!StoreStandIn.Reachable)
			{
				Debug.Log("[store] unreachable");
				listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
				return;
			}
			// Every product gets the same fixed price string, whereas Unity IAP reports each
			// product's localized price from the store.
			List<Product> products = builder.definitions.ConvertAll(d => new Product(d, new ProductMetadata(StoreStandIn.Price)));
			Debug.Log("[store] initialized, " + products.Count + " products");
			listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
		}

		class ExtensionProvider : IExtensionProvider { }

		class StoreController : IStoreController
		{
			readonly IStoreListener listener;
			public ProductCollection products { get; }

			public StoreController(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

			public void InitiatePurchase(string productId)
			{
				Product product = products.WithID(productId);
				if (product == null)
				{
					Debug.Log("[store] unknown product " + productId);
					return;
				}
				if (!StoreStandIn.Paid)
				{
					Debug.Log("[store] purchase " + product.definition.id + " declined (unpaid)");
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				Debug.Log("[store] purchase " + product.definition.id + " paid");
				product.receipt = "stand-in-receipt:" + product.definition.id;
				// The returned PurchaseProcessingResult is ignored in this stub; Unity IAP keeps a
				// purchase answered with Pending open and delivers it again until it is confirmed.
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
		}
	}
}
