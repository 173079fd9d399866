using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using JsonFx.Json;

/// <summary>
/// This class represents a purchasable product that is available for sale in Apple's In-App Purchasing mechanism. Typically the product information is retrieved remotely from iTunes Connect, where the product identifiers, names, and price tiers are configured. The iTunes store front will localized the product based upon the currency of the user's storefront.
/// </summary>
namespace ValnoVia.KPay
{
	public class KPayProduct
	{
		/// <summary>
		/// The product identifier configured in iTunes Connect for this product. Typically the identifier contains a reverse-DNS style name to make it unique to an application and corresponding bundle.
		/// </summary>
		public string productIdentifier;
		
		/// <summary>
		/// The localized name of the product. This is typically configured in iTunes Connect when the product details are created.
		/// </summary>
		public string title;

		/// <summary>
		/// The localized description of the product. This is typically configured in iTunes Connect when the product details are created.
		/// </summary>
		public string description;

		/// <summary>
		/// The product's price based upon the app store's default price tier mapping.
		/// </summary>
		public string price;
		
		/// <summary>
		/// The monetary symbol for the currency of the user's App Store.
		/// </summary>
		public string currencySymbol;

		/// <summary>
		/// The international 3-digit code for the currency of the user's App Store. For example, the code for the United States Dollar is "USD".
		/// </summary>
		public string currencyCode;

		/// <summary>
		/// The localized and formatted price for the product. This is a localized representation of the price, which includes the correct currency symbol for the user and price.
		/// </summary>
		public string formattedPrice;

		/// <summary>
		/// Product type: ENTITLED, CONSUMABLE, SUBSCRIPTION
		/// </summary>
		public string type;

		public KPayProduct()
		{	
		}


		/// <summary>
		/// Expects a JSON array of objects that each have productId, title, description and price
		/// keys.
		/// </summary>
		public static KPayProduct[] productsFromJson(string json)
		{
			var products = new List<KPayProduct>();
			var results = JsonReader.Deserialize<object[]>(json);
			
			foreach (Dictionary<string, object> dict in results) {
				var product = new KPayProduct();
				
				product.productIdentifier =	dict["productId"].ToString();
				product.title =	dict["title"].ToString();
				product.description =	dict["description"].ToString();
				product.price = dict["price"].ToString();
				product.formattedPrice = dict["price"].ToString();
				// currencySymbol is the first character of the price string, so "$0.99" gives "$".
				// This assumes the symbol comes before the amount.
				product.currencySymbol = dict["price"].ToString()[0].ToString();
				products.Add(product);	
			}	
			return products.ToArray();
		}

		/// <summary>
		/// Fields are filled by name from the JSON, so keys must match this class's field names.
		/// </summary>
		public static KPayProduct productFromJson(string json)
		{
			var results = JsonReader.Deserialize<KPayProduct>(json);
			return results;
		}
		
		public override string ToString()
		{
			return String.Format("<KPayProduct>\nID: {0}\nTitle: {1}\nDescription: {2}\nPrice: {3}\nCurrency Symbol: {4}\nFormatted Price: {5}\nCurrency Code: {6}",
				productIdentifier, title, description, price, currencySymbol, formattedPrice, currencyCode);
		}	
	}
}
