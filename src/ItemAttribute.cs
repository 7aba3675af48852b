/*
 * Keeps one list item's XML node and like state and acts on its tap; GetAttribute must run first,
 * since OnItemClick goes through the Main field, which is null until then.
 */
using UnityEngine;
using System.Xml;
using System.IO;
using UnityEngine.UI;

public class ItemAttribute : MonoBehaviour {

	public XmlNode node;
	public XmlNode parentNode;
	public bool LikeState;

	MainScript Main;

	public void GetAttribute()
	{
		Main = GameObject.Find("ScriptController").GetComponent<MainScript>();
	}

	public void CheckLike()
	{
		// Takes the first Like found depth-first, with the object itself checked first; an item
		// without one throws here.
		Like LikeItem = GetComponentsInChildren<Like>()[0];
		LikeItem.Status = LikeState;
		LikeItem.GetComponent<Image>().sprite = LikeItem.LikeTexture[LikeState ? 1 : 0];
	}

	// The item's tap: open a journal, play a downloaded issue or download it.
	public void OnItemClick()
	{
		if(node.ChildNodes.Count > 0)
		{
			Main.ClickOnItem(node);
		}else if(File.Exists(Application.persistentDataPath + "/AssetBundles/" + node.Name)){
			Main.StartCoroutine(Main.AsyncLoad(node.Name));
		}else if(!Menu_GlobalVars.DownloadList.Contains(node)){
			Main.DownloadAsset(node);
		}
	}
}
