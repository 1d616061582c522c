// Stand-in for the Unibill plug-in's PurchasableItem (plug-in not available here): a product as
// the store describes it.
public class PurchasableItem
{
    internal PurchasableItem(string id, string name, string localizedDescription, string localizedPriceString)
    {
        Id = id;
        this.name = name;
        this.localizedDescription = localizedDescription;
        this.localizedPriceString = localizedPriceString;
    }

    public string Id { get; private set; }

    public string name { get; private set; }

    public string localizedDescription { get; private set; }

    public string localizedPriceString { get; private set; }
}
