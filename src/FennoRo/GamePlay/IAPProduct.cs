/*
 * Holds two event payloads that each carry a single success flag, and a Product class that turns
 * store item details from either a raw key/value dictionary or a PurchasableItem into four
 * read-only strings.
 */
using System.Collections.Generic;

using UnityEngine;

namespace FennoRo.GamePlay
{
    public class ItemsLoadedEventArgs
    {
        public ItemsLoadedEventArgs(bool succes)
        {
            this.Succes = succes;
        }

        public bool Succes { get; private set; }
    }

    public class IAPStateChangedEventArgs
    {
        public IAPStateChangedEventArgs(bool succes)
        {
            this.Succes = succes;
        }

        public bool Succes { get; private set; }
    }

    /// <summary>
    /// Just a class for many IAP specific fields
    /// </summary>
    public class Product
    {       
        public Product(Dictionary<string, string> iOSData)
        {
            // Each of the four keys is read only when present; a missing key leaves that property
            // null, and any other keys are ignored.
            if (iOSData.ContainsKey("id")) 
                Id = iOSData["id"];
            if (iOSData.ContainsKey("name"))
                Name = iOSData["name"];
            if (iOSData.ContainsKey("description"))
                Description = iOSData["description"];
            if (iOSData.ContainsKey("price"))
                Price = iOSData["price"];
        }

        /// <summary>
        /// Copies the values straight across; Price is the localized price string, not a number.
        /// </summary>
        public Product(PurchasableItem product) {
            Id = product.Id;
            Name = product.name;
            Description = product.localizedDescription;
            Price = product.localizedPriceString;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Price { get; private set; }
    }
}
