using UnityEngine;
using UnityEngine.UI;

// A shop whose items stand in a grid, each above its price plate in the plates' grid; a refresh lists them anew.
public abstract class PlateShop : Shop {
  private Transform grid;
  private Transform pricePlateGrid;
  private Object pricePlate;

  protected void Load(string gridName, string platesName, string itemPath, string platePath) {
    grid = transform.FindDeepChild(gridName);
    pricePlateGrid = transform.FindDeepChild(platesName);

    shopItem = GSResources.Load(itemPath);
    pricePlate = GSResources.Load(platePath);
  }

  protected override void AddItems() {
    for (int i = 0; i < content.Count; i++) {
      GameObject price = Instantiate(pricePlate) as GameObject;
      price.transform.SetParent(pricePlateGrid, false);
      price.transform.FindDeepChild("PriceText").GetComponent<Text>().text = content[i].price;

      GameObject item = Instantiate(shopItem) as GameObject;
      item.transform.SetParent(grid, false);
      item.transform.FindDeepChild("TitleText").GetComponent<Text>().text = content[i].title;
      ShowItem(item, content[i]);
      item.GetComponent<ShopItem>().Init(this, content[i]);
    }
  }

  public override void Refresh() {
    foreach (Transform t in grid) {
      Destroy(t.gameObject);
    }
    foreach (Transform t in pricePlateGrid) {
      Destroy(t.gameObject);
    }
    content.Clear();
    InitDefaultItems();
    AddItems();
  }

  protected abstract void InitDefaultItems();

  // What the item shows beside its title.
  protected abstract void ShowItem(GameObject item, ShopItem.Content offer);
}
