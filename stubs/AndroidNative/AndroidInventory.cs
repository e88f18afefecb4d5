// Stands in for the Android Native billing plugin (AndroidInventory): the product details
// that the store answered when it was loaded.
using System.Collections.Generic;

public class AndroidInventory
{
	public List<GoogleProductTemplate> products = new List<GoogleProductTemplate>();
}
