/*
 * Each call flips a like flag and shows the matching sprite on this object's Image.
 */
using UnityEngine;
using System.Xml;
using UnityEngine.UI;

public class Like : MonoBehaviour {
    /// <summary>
    /// Needs at least two sprites: index 0 for unliked, index 1 for liked.
    /// </summary>
    public Sprite[] LikeTexture;
 
    public XmlNode node;
    public bool Status;

    public void LikeStatus()
    {
        // The flag flips before the sprite is chosen, so the sprite shows the new state.
        Status = !Status;
        if(Status)
        {
            GetComponent<Image>().sprite = LikeTexture[1];
        }
        else
        {
            GetComponent<Image>().sprite = LikeTexture[0];
        }
    }
}
