// Stands in for the Android Native billing plugin (GoogleProductTemplate): the store's
// details of one product.
public class GoogleProductTemplate
{
	public string SKU = string.Empty;
	public string title = string.Empty;
	public string description = string.Empty;
	public string price = string.Empty;
}
