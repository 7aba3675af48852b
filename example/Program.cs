// The start: plays the part of the engine that hosts the scripts in src/. It builds their scene,
// runs frames and turns typed commands into taps, typing and keys.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// A null parent leaves the object at the scene root; active sets only the object's own flag,
    /// so children of an inactive object count as inactive too.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent?.transform);
        go.SetActive(active);
        return go;
    }

    static GameObject Text(string name, GameObject parent)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<Text>();
        return go;
    }

    static GameObject Image(string name, GameObject parent, Sprite sprite = null, bool enabled = true)
    {
        GameObject go = Make(name, parent);
        Image image = go.AddComponent<Image>();
        image.sprite = sprite;
        image.enabled = enabled;
        return go;
    }

    static Sprite[] Sprites(string first, string second)
    {
        return new[] { new Sprite { name = first }, new Sprite { name = second } };
    }

    // Children in the order the scripts index them: [1] title ... [10].
    static GameObject Item(string tag, GameObject holder)
    {
        GameObject item = Make(tag, holder);
        item.tag = tag;
        item.AddComponent<ItemAttribute>();
        Text("Title", item).AddComponent<PersianParser>().TextHolder = new[] { "" };
        Text("Description", item).AddComponent<PersianParser>().TextHolder = new[] { "" };
        Image("Picture", item);
        Make("Frame", item);
        Image("Downloading", item, new Sprite { name = "Downloading" }, false);
        Text("Progress", item);
        Make("Buttons", item);
        Image("DownloadPlay", item, null, false);
        Sprite[] like = Sprites("Unliked", "Liked");
        // Index 0 is the unliked sprite and 1 the liked one, as CheckLike picks
        // LikeTexture[LikeState ? 1 : 0].
        Image("LikeBTN", item, like[0], false).AddComponent<Like>().LikeTexture = like;
        Image("Share", item, new Sprite { name = "Share" }, false);
        return item;
    }

    // The scene of the app, as its scene file would hold it; returns ScriptController.
    public static GameObject BuildScene()
    {
        // Destroys whatever an earlier build left, so a second call does not leave two
        // ScriptControllers for GameObject.Find to choose from.
        Host.Reset();
        GameObject controller = Make("ScriptController");
        MainScript main = controller.AddComponent<MainScript>();
        UserAuthentication auth = controller.AddComponent<UserAuthentication>();
        main.JournalListPage = auth.HomePage = Make("JournalListPage");
        main.JournalListGrid = Make("JournalListGrid", main.JournalListPage);
        main.FavPage = Make("FavPage", null, false);
        main.FavListGrid = Make("FavListGrid", main.FavPage);
        main.ProfilePage = auth.ProfilePage = Make("ProfilePage", null, false);
        main.Entrance = Make("Entrance", main.ProfilePage);
        auth.EmailInputField_SignIn = Text("EmailSignIn", main.Entrance);
        auth.PasswordInputField_SignIn = Text("PasswordSignIn", main.Entrance);
        auth.EmailInputField_SignUp = Text("EmailSignUp", main.Entrance);
        auth.NickNameInputField_SignUp = Text("NickNameSignUp", main.Entrance);
        auth.PasswordInputField_SignUp = Text("PasswordSignUp", main.Entrance);
        auth.RePasswordInputField_SignUp = Text("RePasswordSignUp", main.Entrance);
        main.ProfileUser = Make("ProfileUser", main.ProfilePage, false);
        main.ProfileEmail = Text("ProfileEmail", main.ProfileUser);
        main.ProfileNickName = Text("ProfileNickName", main.ProfileUser);
        main.ForgetPanel = Make("ForgetPanel", main.ProfilePage, false);
        main.EmailReset = Text("EmailReset", main.ForgetPanel);
        main.ContactPage = Make("ContactPage", null, false);
        main.KTPage = Make("KTPage", null, false);
        main.LoadingPage = auth.LoadingPage = Make("LoadingPage", null, false);
        main.ExitPage = Make("ExitPage", null, false);
        main.MessagePanel = auth.MessageBox = Make("MessagePanel", null, false);
        auth.MessageText = Text("MessageText", Make("Message", main.MessagePanel));
        GameObject footer = Make("Footer");
        // Each inner assignment stores the Off/On pair on MainScript and shows one sprite: Home
        // starts on [1], its On sprite, and the other buttons start on [0].
        main.HomeBTN = Image("HomeBTN", footer, (main.HomeTex = Sprites("HomeOff", "HomeOn"))[1]);
        main.ProfileBTN = Image("ProfileBTN", footer, (main.ProfileTex = Sprites("ProfileOff", "ProfileOn"))[0]);
        main.KTBTN = Image("KTBTN", footer, (main.KTTex = Sprites("KTOff", "KTOn"))[0]);
        main.AboutBTN = Image("AboutBTN", footer, (main.AboutTex = Sprites("AboutOff", "AboutOn"))[0]);
        main.FavBTN = Image("FavBTN", footer, (main.FavoritTex = Sprites("FavoritOff", "FavoritOn"))[0]);
        main.DownlodPlay = Sprites("Play", "Download");
        // Inactive, so Find and Frame skip the item templates; clones that Instantiate makes from
        // them get no parent and are active.
        GameObject prefabs = Make("Prefabs", null, false);
        main.JournalItem = Item("JournalItem", prefabs);
        main.FavItem = Item("FavItem", prefabs);
        return controller;
    }

    // Runs frames, about fifty a second, for that long (at least one).
    public static void Frames(double seconds)
    {
        // The do-while runs one frame even for zero seconds, which Frames(0) in Main needs;
        // Frames(0.1) gives about five frames.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        do
        {
            Host.Frame();
            Thread.Sleep(20);
        } while (DateTime.Now < end);
    }

    static void Show(Transform t, string indent)
    {
        if (!t.gameObject.activeSelf) return;
        Text text = t.GetComponent<Text>();
        Image image = t.GetComponent<Image>();
        // Newlines are escaped to keep one object per line; an image is shown only when it is
        // enabled and has a sprite, either as the sprite's name or, when the sprite has a texture,
        // as its size.
        Console.WriteLine(indent + t.name
            + (text == null ? "" : " \"" + text.text.Replace("\n", "\\n") + "\"")
            + (image?.sprite == null || !image.enabled ? "" : " [" + (image.sprite.texture == null ? image.sprite.name : "picture " + image.sprite.texture.width + "x" + image.sprite.texture.height) + "]"));
        foreach (Transform child in t) Show(child, indent + "  ");
    }

    static void Run(string line)
    {
        // At most four words, so an argument keeps its spaces: "click A Go hello world" passes
        // "hello world".
        string[] words = line.Split(' ', 4);
        switch (words[0])
        {
            case "click":
                // "true" or "false" becomes a bool and anything else stays a string; with no
                // fourth word the argument is null, and SendMessage then looks for a method
                // without parameters.
                object arg = words.Length < 4 ? null : bool.TryParse(words[3], out bool b) ? b : words[3];
                GameObject.Find(words[1]).SendMessage(words[2], arg);
                break;
            case "type":
                // Split into three so the typed text keeps its spaces; "type EmailSignIn" with
                // nothing after it clears the field.
                GameObject.Find(words[1]).GetComponent<Text>().text = line.Split(' ', 3).ElementAtOrDefault(2) ?? "";
                break;
            case "key":
                // Unknown key names throw; Frame clears the press at its end, so GetKeyUp sees it
                // during one frame.
                Input.Press(Enum.Parse<KeyCode>(words[1]));
                break;
            case "wait":
                // Invariant culture, so "0.5" parses the same under any locale.
                Frames(double.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "show":
                // FindObjectsOfType returns only objects active in the hierarchy; keeping those
                // without a parent prints each visible tree once.
                foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) Show(root, "");
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("commands: click <object> <method> [arg], type <object> <text>, key Escape, wait <seconds>, show, quit");
                break;
        }
    }

    static void Main(string[] args)
    {
        // The first argument other than --offline names the data folder; without one, JournalsData
        // in the user's home folder is used.
        Application.persistentDataPath = args.FirstOrDefault(a => a != "--offline")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "JournalsData");
        Application.internetReachability = args.Contains("--offline") ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        bool quit = false;
        // Application.Quit raises quitting, which ends the loop below.
        Application.quitting += () => quit = true;
        BuildScene();
        BlockingCollection<string> commands = new BlockingCollection<string>();
        // ReadLine blocks, so it runs on a background thread and frames go on between commands;
        // end of input queues a quit.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();
        while (!quit)
        {
            // TryTake does not wait: at most one command runs per pass, and each is followed by
            // one frame.
            if (commands.TryTake(out string line))
            {
                // Find gives null for a missing or inactive object, hence the message; exceptions
                // inside methods reached by SendMessage are printed by Host.Call instead.
                try { Run(line.Trim()); }
                catch (Exception e) { Console.WriteLine(line + ": " + (e is NullReferenceException ? "no such active object" : e.Message)); }
            }
            Frames(0);
        }
    }
}
