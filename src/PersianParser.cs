/*
 * Shows the first TextHolder string on this object's Text, reshaped by PersianCharacterPatcher
 * when the component starts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityPersianPatcher;

public class PersianParser : MonoBehaviour {

	public string[] TextHolder;

	// Use this for initialization
	void Start () {
		SetText (0);	
	}

	public void SetText(int i){
		if (TextHolder.Length > 0 && TextHolder[i] != string.Empty)
		{
			GetComponent<Text> ().text = PersianCharacterPatcher.Patch (TextHolder[i]);
		}
	}
}
