/*
 * Builds a portrait menu that lists content entries from an XML catalog and lets the user browse,
 * favorite and download them. The catalog is fetched from the remote server when online and cached
 * under persistentDataPath; otherwise the cached copy is read. Each child element of the current
 * node becomes a list entry through a chain: ImageLoader loads its picture from the disk cache or
 * the server, stores it in the shared CurrentBTNSprite, and starts AssignSpite, which clones a
 * prefab and fills in texts and state icons. ClickOnItem descends into a node and Back climbs to
 * its parent, while the footer handlers switch pages. Favorites come from a server table keyed by
 * the nickname in user.txt, and Menu_GlobalVars.DownloadManager fetches asset bundles, tracked in
 * a static list.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using UnityEngine.UI;
using System.IO;

public class MainScript : MonoBehaviour {

	//Objects
	public int Version;

	public GameObject JournalListPage;
	public GameObject JournalListGrid;
	/// <summary>
	/// Prefab cloned once per catalog entry. AssignSpite reaches its parts by position in
	/// GetComponentsInChildren order, where index 0 is the clone itself, so reordering the prefab's
	/// hierarchy changes what indices 1, 2, 3, 5, 8, 9 and 10 point at.
	/// </summary>
	public GameObject JournalItem;
	public GameObject FavItem;

	public GameObject ProfilePage;
	public GameObject Entrance;
	public GameObject ProfileUser;
	public GameObject ProfileEmail;
	public GameObject ProfileNickName;

	public GameObject ContactPage;
	public GameObject KTPage;
	public GameObject FavPage;
	public GameObject LoadingPage;
	public GameObject ExitPage;

	public GameObject HomeBTN;
	public GameObject ProfileBTN;
	public GameObject KTBTN;
	public GameObject AboutBTN;
	public GameObject FavBTN;

	public GameObject MessagePanel;

	public GameObject ForgetPanel;
	public GameObject EmailReset;




	/// <summary>
	/// Footer button sprites: in every footer handler, index 1 is the look for the selected page's
	/// button and index 0 the look for the others.
	/// </summary>
	public Sprite[]	HomeTex;
	public Sprite[] ProfileTex;
	public Sprite[] KTTex;
	public Sprite[] AboutTex;
	public Sprite[] FavoritTex;
	/// <summary>
	/// Index 0 is shown when an entry's bundle is already on disk, and index 1 when it still has to
	/// be downloaded.
	/// </summary>
	public Sprite[] DownlodPlay;

	public XmlDocument		XmlDoc;
	/// <summary>
	/// The catalog level currently listed; Back treats null or an element named "Elements" as the
	/// top level.
	/// </summary>
	public XmlNode			node;

	public XmlDocument		XmlFav;
	public XmlNode			nodeFav;
	public GameObject 		FavListGrid;
	
	
	
	//Else Things
	private Sprite			CurrentBTNSprite;
	
	public ArrayList		AllNode;
	/// <summary>
	/// Result of the last Search call.
	/// </summary>
	public XmlNodeList		NodeList;

	//Login Panel
	string Email;
	string Pass;
	string NickName;

	//Else
	string[] FaveNodes;

	/// <summary>
	/// The folders are created before anything writes to them, because File.WriteAllBytes into a
	/// missing folder throws.
	/// </summary>
	void Start () {
		Screen.orientation		=	ScreenOrientation.Portrait;
		Screen.sleepTimeout		=	SleepTimeout.SystemSetting;

		if(!Directory.Exists(Application.persistentDataPath + "/xml"))
		{
			Directory.CreateDirectory(Application.persistentDataPath + "/xml");
		}
		if(!Directory.Exists(Application.persistentDataPath + "/Images"))
		{
			Directory.CreateDirectory(Application.persistentDataPath + "/Images");
		}
		if(!Directory.Exists(Application.persistentDataPath + "/Videos"))
		{
			Directory.CreateDirectory(Application.persistentDataPath + "/Videos");
		}
		if(!Directory.Exists(Application.persistentDataPath + "/AssetBundles"))
		{
			Directory.CreateDirectory(Application.persistentDataPath + "/AssetBundles");
		}
		if(!Directory.Exists(Application.persistentDataPath + "/ScreenShot"))
		{
			Directory.CreateDirectory(Application.persistentDataPath + "/ScreenShot");
		}
		if(!Directory.Exists(Application.persistentDataPath + "/UserAcount"))
		{
			Directory.CreateDirectory(Application.persistentDataPath + "/UserAcount");
		}

		// DownloadList starts as null, so this must run before DownloadAsset adds to it or
		// AssignSpite checks it.
		Menu_GlobalVars.DownloadList = new ArrayList();

		Initialize();
	}

	public void Initialize()
	{
		// Online, the catalog is downloaded; offline, the cached copy is read if present; offline
		// with no cache, nothing is listed.
		if(Application.internetReachability != NetworkReachability.NotReachable)
		{
			StartCoroutine(DownloadList());
		}else if(File.Exists(Application.persistentDataPath + "/xml/List.xml")){
			print("Internet connection failed");
			StartCoroutine(ReadList());
		}
	}

	public IEnumerator ReadList(){
		XmlDoc = new XmlDocument ();
		WWW List = new WWW ("file:///" + Application.persistentDataPath + "/xml/List.xml");
		yield return List;
		XmlDoc.LoadXml (List.text);
		// The catalog root must be the document's first child node; its children become the listed
		// entries.
		node = XmlDoc.ChildNodes [0];
		ListItem (node);
	}

	public IEnumerator DownloadList(){
		XmlDoc = new XmlDocument ();
		WWW List = new WWW ("http://arcontent.example/OnlineAR/Xml/List.xml");
		yield return List;
		// On a download error the cached catalog is used if one exists; otherwise the coroutine
		// ends with an empty list.
		if(!string.IsNullOrEmpty(List.error))
		{
			if(File.Exists(Application.persistentDataPath + "/xml/List.xml"))
			{
				StartCoroutine(ReadList());
			}
			yield break;
		}
		XmlDoc.LoadXml (List.text);
		node = XmlDoc.ChildNodes [0];
		// LoadXml throws on malformed text before this point, so the cache is overwritten only by
		// a catalog that parsed.
		XmlDoc.Save (Application.persistentDataPath + "/xml/List.xml");
		ListItem (node);
	}

	/// <summary>
	/// Entries with a cached picture load from disk; the rest load from the server only when
	/// online, so offline entries without a cached picture are left out. Entries appear in the
	/// order their loads finish, which need not match document order.
	/// </summary>
	public void ListItem(XmlNode node)
	{
		for(int a = 0; a < node.ChildNodes.Count; a++)
		{
			if(File.Exists(Application.persistentDataPath + "/Images/" + node.ChildNodes[a].Name + ".png"))
			{
				StartCoroutine(ImageLoader(node.ChildNodes[a].Name,node.ChildNodes[a],"file:///" + Application.persistentDataPath + "/Images/" + node.ChildNodes[a].Name + ".png"));
			}
			else if(Application.internetReachability != NetworkReachability.NotReachable)
			{
				StartCoroutine(ImageLoader(node.ChildNodes[a].Name,node.ChildNodes[a],"http://arcontent.example/OnlineAR/Images/" + node.ChildNodes[a].Name + ".png"));
			}
		}
	}

	public void OnClearList()
	{
		// Only objects tagged "JournalItem" are removed, so the prefab must carry that tag.
		GameObject[] Items	=	GameObject.FindGameObjectsWithTag("JournalItem");
		if(Items.Length > 0)
		{
			for(int a = 0; a < Items.Length; a++)
			{
				Destroy(Items[a].gameObject);
			}
		}
	}

	IEnumerator ImageLoader(string name, XmlNode node, string address)
	{
		WWW Pic	=	new WWW (address);
		yield return Pic;

		if(string.IsNullOrEmpty(Pic.error) && Pic.isDone)
		{
			byte[] bytes =  Pic.texture.EncodeToPNG();
			// The PNG is rewritten even when it came from the cache, and this file is what
			// ListItem checks next time.
			File.WriteAllBytes(Application.persistentDataPath + "/Images/" + name + ".png", bytes );
			// Pivot at the bottom-left corner, with one pixel per world unit.
			CurrentBTNSprite = Sprite.Create(Pic.texture,new Rect(0,0,Pic.texture.width,Pic.texture.height),new Vector2(0.0f,0.0f),1.0f);

			// StartCoroutine runs AssignSpite synchronously up to its first yield, so the clone
			// takes this loader's sprite before another loader can overwrite CurrentBTNSprite.
			StartCoroutine(AssignSpite(node));
		}else{
			print (Pic.error);
		}
	}

	IEnumerator AssignSpite(XmlNode node)
	{
		GameObject Clone = Instantiate(JournalItem,new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		Clone.transform.SetParent(JournalListGrid.transform, false);
		Clone.transform.name			=	node.Name;
		Clone.GetComponentsInChildren<Transform>()[3].GetComponent<Image>().sprite	=	CurrentBTNSprite;
		// Each entry element needs lang, name and des attributes; a missing one makes Attributes
		// return null and this line throws.
		if(node.Attributes["lang"].Value == "farsi")
		{
			// Start has not yet run on the fresh clone, so PersianParser.Start picks up these
			// strings and writes the patched text.
			Clone.GetComponentsInChildren<Transform>()[1].GetComponent<PersianParser>().TextHolder[0]	=	node.Attributes["name"].Value;                                                
			Clone.GetComponentsInChildren<Transform>()[2].GetComponent<PersianParser>().TextHolder[0]	=	node.Attributes["des"].Value;	
		}else{
			// The parser is disabled so its Start does not run and cannot replace the plain text
			// set below with whatever TextHolder holds.
			Clone.GetComponentsInChildren<Transform>()[1].GetComponent<PersianParser>().enabled	=	false;                                                
			Clone.GetComponentsInChildren<Transform>()[2].GetComponent<PersianParser>().enabled	=	false;
			Clone.GetComponentsInChildren<Transform>()[1].GetComponent<Text>().text	=	node.Attributes["name"].Value;                                               
			Clone.GetComponentsInChildren<Transform>()[2].GetComponent<Text>().text	=	node.Attributes["des"].Value;	
		}

		// Only leaf entries get a state icon: a play icon and like state if the bundle file
		// exists, a progress indicator if it is being downloaded, otherwise a download icon.
		if(node.ChildNodes.Count == 0)
		{
			if(File.Exists(Application.persistentDataPath + "/AssetBundles/" + node.Name))
			{
				Clone.GetComponentsInChildren<Transform>()[8].GetComponent<Image>().enabled	=	true;
				Clone.GetComponentsInChildren<Transform>()[8].GetComponent<Image>().sprite	=	DownlodPlay[0];
				
				// Each leaf whose bundle is on disk fetches the favorites table again and shows
				// the loading page while it waits.
				yield return StartCoroutine(ReadTable());
				Clone.GetComponent<ItemAttribute>().LikeState = CheckNodeExist(node.Name);
				Clone.GetComponent<ItemAttribute>().CheckLike();
				
				Clone.GetComponentsInChildren<Transform>()[9].GetComponent<Image>().enabled	=	true;
				Clone.GetComponentsInChildren<Transform>()[10].GetComponent<Image>().enabled	=	true;
			}else if(Menu_GlobalVars.DownloadList.Contains(node))
			{
				Clone.GetComponentsInChildren<Transform>()[5].GetComponent<Image>().enabled	=	true;
			}else{
				Clone.GetComponentsInChildren<Transform>()[8].GetComponent<Image>().enabled	=	true;
				Clone.GetComponentsInChildren<Transform>()[8].GetComponent<Image>().sprite	=	DownlodPlay[1];
			}
		}
		
		Clone.GetComponent<ItemAttribute>().GetAttribute();
		Clone.GetComponent<ItemAttribute>().node = node;
		// Both fields get the same node.
		Clone.GetComponent<ItemAttribute>().parentNode = node;
	}

	/// <summary>
	/// Does nothing beyond toggling the loading page unless user.txt exists. If the request fails,
	/// FaveNodes keeps its previous value.
	/// </summary>
	public IEnumerator ReadTable()
	{
		LoadingPage.SetActive(true);

		if(File.Exists(Application.persistentDataPath + "/UserAcount/user.txt"))
		{
			WWW userFile	=	new WWW ("file:///" + Application.persistentDataPath + "/UserAcount/user.txt");
			yield return userFile;
			
			WWWForm form = new WWWForm();
			// user.txt is colon-separated, and its third field is the nickname.
			form.AddField("nickname", userFile.text.Split(':')[2]);
			WWW sendData = new WWW("http://arcontent.example/OnlineAR/PHP/LoadTable.php", form);
			yield return sendData;
			if(sendData.isDone && string.IsNullOrEmpty(sendData.error))
			{
				FaveNodes = sendData.text.Split(':');
			}
		}
		
		LoadingPage.SetActive(false);
	}

	/// <summary>
	/// Exact string match against the last favorites table; null or empty tables give false.
	/// </summary>
	public bool CheckNodeExist(string name)
	{
		bool Cmp		=	false;

		if(FaveNodes != null)
		{
			if(FaveNodes.Length > 0)
			{
				for(int a = 0; a< FaveNodes.Length; a++)
				{
					if(name == FaveNodes[a])
					{
						Cmp		=	true;
						break;
					}
				}
			}
		}
		return Cmp;
	}

	/// <summary>
	/// Each favorite name is used as an element name in an XPath search anywhere below the catalog,
	/// and the first match is listed. The loop stops before the last split piece; for a reply of
	/// "a:b:" it looks up "a" and "b".
	/// </summary>
	public IEnumerator FavListCreator()
	{
		yield return StartCoroutine(ReadTable());

		if(FaveNodes != null)
		{
			if(FaveNodes.Length > 0)
			{
				for(int i = 0; i < FaveNodes.Length - 1; i++)
				{
						XmlNodeList xnList = XmlDoc.SelectNodes(".//" + FaveNodes[i]);
						if(xnList.Count > 0)
						{
							print (xnList[0].Attributes["name"].Value);
							// Pictures are read only from the local cache; an entry whose picture
							// was never cached fails in ImageFavLoader and is not listed.
							StartCoroutine(ImageFavLoader(xnList[0].Name, xnList[0], "file:///" + Application.persistentDataPath + "/Images/" + xnList[0].Name + ".png"));
						}
				}
			}
		}
	}

	public void OnClearFavList()
	{
		GameObject[] Items	=	GameObject.FindGameObjectsWithTag("FavItem");
		if(Items.Length > 0)
		{
			for(int a = 0; a < Items.Length; a++)
			{
				Destroy(Items[a].gameObject);
			}
		}
	}
	
	/// <summary>
	/// Same as ImageLoader, except it hands off to AssignFavSpite.
	/// </summary>
	IEnumerator ImageFavLoader(string name, XmlNode node, string address)
	{
		WWW Pic	=	new WWW (address);
		yield return Pic;
		if(string.IsNullOrEmpty(Pic.error) && Pic.isDone)
		{
			byte[] bytes =  Pic.texture.EncodeToPNG();
			File.WriteAllBytes(Application.persistentDataPath + "/Images/" + name + ".png", bytes );
			CurrentBTNSprite = Sprite.Create(Pic.texture,new Rect(0,0,Pic.texture.width,Pic.texture.height),new Vector2(0.0f,0.0f),1.0f);

			StartCoroutine(AssignFavSpite(node));
		}else{
			print (Pic.error);
		}
	}
	
	/// <summary>
	/// Same as AssignSpite, but it clones FavItem under FavListGrid, so that prefab needs the same
	/// child order.
	/// </summary>
	IEnumerator AssignFavSpite(XmlNode node)
	{
		GameObject Clone = Instantiate(FavItem,new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
		Clone.transform.SetParent(FavListGrid.transform, false);
		Clone.transform.name			=	node.Name;
		Clone.GetComponentsInChildren<Transform>()[3].GetComponent<Image>().sprite	=	CurrentBTNSprite;
		if(node.Attributes["lang"].Value == "farsi")
		{
			Clone.GetComponentsInChildren<Transform>()[1].GetComponent<PersianParser>().TextHolder[0]	=	node.Attributes["name"].Value;                                                
			Clone.GetComponentsInChildren<Transform>()[2].GetComponent<PersianParser>().TextHolder[0]	=	node.Attributes["des"].Value;	
		}else{
			Clone.GetComponentsInChildren<Transform>()[1].GetComponent<PersianParser>().enabled	=	false;                                                
			Clone.GetComponentsInChildren<Transform>()[2].GetComponent<PersianParser>().enabled	=	false;
			Clone.GetComponentsInChildren<Transform>()[1].GetComponent<Text>().text	=	node.Attributes["name"].Value;                                               
			Clone.GetComponentsInChildren<Transform>()[2].GetComponent<Text>().text	=	node.Attributes["des"].Value;	
		}

		if(node.ChildNodes.Count == 0)
		{
			if(File.Exists(Application.persistentDataPath + "/AssetBundles/" + node.Name))
			{
				Clone.GetComponentsInChildren<Transform>()[8].GetComponent<Image>().enabled	=	true;
				Clone.GetComponentsInChildren<Transform>()[8].GetComponent<Image>().sprite	=	DownlodPlay[0];
				
				yield return StartCoroutine(ReadTable());
				Clone.GetComponent<ItemAttribute>().LikeState = CheckNodeExist(node.Name);
				Clone.GetComponent<ItemAttribute>().CheckLike();
				
				Clone.GetComponentsInChildren<Transform>()[9].GetComponent<Image>().enabled	=	true;
				Clone.GetComponentsInChildren<Transform>()[10].GetComponent<Image>().enabled	=	true;
			}else if(Menu_GlobalVars.DownloadList.Contains(node))
			{
				Clone.GetComponentsInChildren<Transform>()[5].GetComponent<Image>().enabled	=	true;
			}else{
				Clone.GetComponentsInChildren<Transform>()[8].GetComponent<Image>().enabled	=	true;
				Clone.GetComponentsInChildren<Transform>()[8].GetComponent<Image>().sprite	=	DownlodPlay[1];
			}
		}
		
		Clone.GetComponent<ItemAttribute>().GetAttribute();
		Clone.GetComponent<ItemAttribute>().node = node;
		Clone.GetComponent<ItemAttribute>().parentNode = node;
	}

	//Footer Buttons
	public void Home(){
		// Each footer handler activates one page, hides the others and the forget-password panel,
		// and highlights only its own button.
		JournalListPage.SetActive(true);
		ProfilePage.SetActive(false);
		ContactPage.SetActive(false);
		KTPage.SetActive(false);
		FavPage.SetActive(false);

		ForgetPanel.SetActive(false);

		HomeBTN.GetComponent<Image>().sprite = HomeTex[1];
		ProfileBTN.GetComponent<Image>().sprite = ProfileTex[0];
		KTBTN.GetComponent<Image>().sprite = KTTex[0];
		AboutBTN.GetComponent<Image>().sprite = AboutTex[0];
		FavBTN.GetComponent<Image>().sprite = FavoritTex[0];
	}
	public void Favorit(){
		FavPage.SetActive(true);
		JournalListPage.SetActive(false);
		ProfilePage.SetActive(false);
		ContactPage.SetActive(false);
		KTPage.SetActive(false);

		ForgetPanel.SetActive(false);

		HomeBTN.GetComponent<Image>().sprite = HomeTex[0];
		ProfileBTN.GetComponent<Image>().sprite = ProfileTex[0];
		KTBTN.GetComponent<Image>().sprite = KTTex[0];
		AboutBTN.GetComponent<Image>().sprite = AboutTex[0];
		FavBTN.GetComponent<Image>().sprite = FavoritTex[1];
		// Old favorite entries are destroyed first; otherwise each visit would add a second copy
		// of every entry.
		OnClearFavList();

		StartCoroutine(FavListCreator());
	}
	public void Profile(){
		JournalListPage.SetActive(false);
		ContactPage.SetActive(false);
		ProfilePage.SetActive(true);
		KTPage.SetActive(false);
		FavPage.SetActive(false);

		ForgetPanel.SetActive(false);
		
		HomeBTN.GetComponent<Image>().sprite = HomeTex[0];
		ProfileBTN.GetComponent<Image>().sprite = ProfileTex[1];
		KTBTN.GetComponent<Image>().sprite = KTTex[0];
		AboutBTN.GetComponent<Image>().sprite = AboutTex[0];
		FavBTN.GetComponent<Image>().sprite = FavoritTex[0];

		// Being logged in means only that user.txt exists.
		if(File.Exists(Application.persistentDataPath + "/UserAcount/user.txt"))
		{
			Entrance.SetActive(false);
			ProfileUser.SetActive(true);

			StartCoroutine(ProfileSetting());
		}else{
			Entrance.SetActive(true);
			ProfileUser.SetActive(false);
		}
	}

	public IEnumerator ProfileSetting()
	{
		WWW userFile	=	new WWW ("file:///" + Application.persistentDataPath + "/UserAcount/user.txt");
		yield return userFile;
		// The email is the first field and the nickname the third; a file with fewer than three
		// fields throws here.
		Email	=	userFile.text.Split(':')[0];
		NickName	=	userFile.text.Split(':')[2];
		ProfileEmail.GetComponent<Text>().text		=	Email;
		ProfileNickName.GetComponent<Text>().text	=	NickName;
	}

	public void SignOutAct()
	{
		// Deleting the file is the whole sign-out; clearing FaveNodes makes CheckNodeExist return
		// false until ReadTable runs again.
		File.Delete(Application.persistentDataPath + "/UserAcount/user.txt");
		FaveNodes = null;
		Entrance.SetActive(true);
		ProfileUser.SetActive(false);
	}

	public void ResetPasswordBTN()
	{
		// Empty input sends no request.
		if(EmailReset.GetComponent<Text>().text != string.Empty)
		{
			StartCoroutine(ResetPassword());
		}
	}
	/// <summary>
	/// Unlike the other footer handlers, this one leaves ForgetPanel in its current state.
	/// </summary>
	public void Contact(){
		JournalListPage.SetActive(false);
		ContactPage.SetActive(true);
		ProfilePage.SetActive(false);
		KTPage.SetActive(false);
		FavPage.SetActive(false);

		HomeBTN.GetComponent<Image>().sprite = HomeTex[0];
		ProfileBTN.GetComponent<Image>().sprite = ProfileTex[0];
		KTBTN.GetComponent<Image>().sprite = KTTex[0];
		AboutBTN.GetComponent<Image>().sprite = AboutTex[1];
		FavBTN.GetComponent<Image>().sprite = FavoritTex[0];
	}
	public void KT(){
		JournalListPage.SetActive(false);
		ContactPage.SetActive(false);
		ProfilePage.SetActive(false);
		KTPage.SetActive(true);
		FavPage.SetActive(false);

		ForgetPanel.SetActive(false);

		HomeBTN.GetComponent<Image>().sprite = HomeTex[0];
		ProfileBTN.GetComponent<Image>().sprite = ProfileTex[0];
		KTBTN.GetComponent<Image>().sprite = KTTex[1];
		AboutBTN.GetComponent<Image>().sprite = AboutTex[0];
		FavBTN.GetComponent<Image>().sprite = FavoritTex[0];
	}

	/// <summary>
	/// Checks in this order: off the list page, go home; in the forget panel, return to the login
	/// entrance; at the top level with no exit prompt, show it; with the prompt shown, hide it;
	/// otherwise climb one catalog level.
	/// </summary>
	public void Back(){
		if(!JournalListPage.activeInHierarchy && !ForgetPanel.activeInHierarchy)
		{
			Home();
		}else if(ForgetPanel.activeInHierarchy){
			Entrance.SetActive(true);
			ForgetPanel.SetActive(false);
		}else if(JournalListPage.activeInHierarchy && (node == null || node.Name == "Elements") && !ExitPage.activeInHierarchy){
			ExitPage.SetActive(true);
		}else if(ExitPage.activeInHierarchy && JournalListPage.activeInHierarchy){
			ExitPage.SetActive(false);
		}else{
			OnClearList();
			node = node.ParentNode;
			ListItem(node);
		}
	}

	public void HyperLink(string url)
	{
		Application.OpenURL(url);
	}

	void Update(){
		// The Escape key also carries the Android back button, so it drives Back.
		if(Input.GetKeyUp(KeyCode.Escape)){
			Back();
		}
	}

	/// <summary>
	/// Only entries with children navigate; leaves are handled elsewhere.
	/// </summary>
	public void ClickOnItem(XmlNode node)
	{
		if(node.ChildNodes.Count > 0)
		{
			OnClearList();

			this.node = node;
			ListItem(node);
		}else{
			print("Hasn't Child");
		}
	}

	public IEnumerator AsyncLoad(string name){
		WWW www = new WWW("file:///" + Application.persistentDataPath + "/AssetBundles/" + name);
		yield return www;
		// The bundle is loaded first so that its scene can be loaded by name, and the scene name
		// must equal the bundle file name.
		AssetBundle bundle = www.assetBundle;
		AsyncOperation Asyc = Application.LoadLevelAsync(name);
		yield return Asyc;
	}

	public void DownloadAsset(XmlNode node){
		// The node is listed before the download starts, so any list rebuild meanwhile shows the
		// progress indicator.
		Menu_GlobalVars.DownloadList.Add(node);
		Menu_GlobalVars	VarHandle	=	new Menu_GlobalVars();
		// The entry is found by object name, so entry names must be unique in the scene.
		GameObject DownloadItem		=	GameObject.Find(node.Name);
		DownloadItem.GetComponentsInChildren<Transform>()[8].GetComponent<Image>().enabled	=	false;
		// Menu_GlobalVars is not a MonoBehaviour, so its coroutine runs on this component.
		StartCoroutine(VarHandle.DownloadManager(node));
	}

	public void MessageVisibility(bool b)
	{
		MessagePanel.SetActive(b);
	}

	public void Search(string nameSearch)
	{
		// The result is stored and printed only.
		NodeList = XmlDoc.SelectNodes(".//" + nameSearch);
		print (NodeList.Count);
	}



	public IEnumerator ResetPassword()
	{
		LoadingPage.SetActive(true);
		WWWForm form = new WWWForm();
		form.AddField("email", EmailReset.GetComponent<Text>().text);
		WWW sendData = new WWW("http://arcontent.example/OnlineAR/PHP/ForgetPassword.php", form);
		yield return sendData;
		
		if(string.IsNullOrEmpty(sendData.error) && sendData.isDone)
		{
			MessagePanel.SetActive(true);
			// The server's reply is shown as-is in the second text under the panel's second child.
			MessagePanel.GetComponentsInChildren<Transform>()[1].GetComponentsInChildren<Transform>()[1].GetComponent<Text>().text	=	sendData.text;
			LoadingPage.SetActive(false);
		}else{
			MessagePanel.SetActive(true);
			MessagePanel.GetComponentsInChildren<Transform>()[1].GetComponentsInChildren<Transform>()[1].GetComponent<Text>().text	=	"Internet Connection Failed!";
			LoadingPage.SetActive(false);
		}
	}

	public void ForgetPassBTN()
	{
		Entrance.SetActive(false);
		ForgetPanel.SetActive(true);
	}

	public void Exit()
	{
		print ("Exit");
		Application.Quit();
	}
}

/// <summary>
/// DownloadList is static, so every download and every list rebuild share one record of bundles in
/// progress.
/// </summary>
public class Menu_GlobalVars {

	public	static	bool		EnterScene;
	public static ArrayList DownloadList = null;
	public IEnumerator DownloadManager(XmlNode node){

		// The screen stays awake while any download runs and returns to the system setting when
		// the list empties.
		Screen.sleepTimeout			=	SleepTimeout.NeverSleep;

		float LastProgress			=	0;
		float LastTime				=	Time.time;
		WWW url						=	new WWW ("http://arcontent.example/OnlineAR/AndroidAssetBundles/" + node.Name);
		// WaitForSeconds(0.001f) resumes about once a frame. Each pass writes the percentage to
		// the entry if it is on screen; progress 0.374 shows "37".
		while (!url.isDone) 
		{
			GameObject DownloadItem				=	GameObject.Find(node.Name);
			if(DownloadItem != null)
			{
				DownloadItem.GetComponentsInChildren<Transform>()[6].GetComponent<Text>().text			=	((int)(url.progress * 100)).ToString();
			}

			yield return new WaitForSeconds(0.001f);
			// Stall check every ten seconds: if progress has not moved since the last check, the
			// download is abandoned. For example, 0.42 at one check and still 0.42 ten seconds
			// later aborts.
			if(Time.time > LastTime+10)
			{
				if(LastProgress == url.progress)
				{
					url.Dispose();
					GameObject ScrCtrl		=	GameObject.Find("ScriptController");
					ScrCtrl.GetComponent<MainScript>().OnClearList();
					ScrCtrl.GetComponent<MainScript>().ListItem(node.ParentNode);
					ScrCtrl.GetComponent<MainScript>().MessagePanel.SetActive(true);
					ScrCtrl.GetComponent<MainScript>().MessagePanel.GetComponentsInChildren<Transform>()[1].GetComponentsInChildren<Transform>()[1].GetComponent<Text>().text	=	"Internet Connection Failed!";
					DownloadList.Remove(node);
					if(DownloadList.Count < 1)
					{
						Screen.sleepTimeout			=	SleepTimeout.SystemSetting;
					}
					yield break;
				}else{
					LastProgress		=	url.progress;
					LastTime			=	Time.time;
				}
			}
		}
		yield return url;
		if(string.IsNullOrEmpty(url.error) && url.isDone)
		{
				byte[] bytes					=	url.bytes;
				// The file is saved under the node name, which AssignSpite's File.Exists test
				// looks for, and the parent level is rebuilt so the entry shows its play icon.
				File.WriteAllBytes(Application.persistentDataPath + "/AssetBundles/" + node.Name, bytes );

				GameObject ScrCtrl		=	GameObject.Find("ScriptController");
				ScrCtrl.GetComponent<MainScript>().OnClearList();
				ScrCtrl.GetComponent<MainScript>().ListItem(node.ParentNode);

			DownloadList.Remove(node);
			if(DownloadList.Count < 1)
			{
				Screen.sleepTimeout			=	SleepTimeout.SystemSetting;
			}
		}else{
			// On error the list is rebuilt and the message panel is shown with whatever text it
			// already holds.
			url.Dispose();
			GameObject ScrCtrl		=	GameObject.Find("ScriptController");
			ScrCtrl.GetComponent<MainScript>().OnClearList();
			ScrCtrl.GetComponent<MainScript>().ListItem(node.ParentNode);
			ScrCtrl.GetComponent<MainScript>().MessageVisibility(true);
			DownloadList.Remove(node);
			if(DownloadList.Count < 1)
			{
				Screen.sleepTimeout			=	SleepTimeout.SystemSetting;
			}
		}
	}
}
