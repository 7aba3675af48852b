/*
 * Base class that builds a new scene on each Start call, using a temporary data folder unique to
 * each test instance and capturing console output. Its helpers find objects by name, send them
 * messages, read their text and sprites, and run frames until a condition holds. Parallel runs are
 * disabled for the assembly because Application, Console and HttpClient.DefaultProxy are shared by
 * the whole process.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the scene that the example builds, on a data folder of its own, and runs its frames.
public abstract class SceneTest
{
    protected static readonly string Content = Path.Combine(AppContext.BaseDirectory, "content");
    /// <summary>
    /// This is a field initializer, and xUnit creates one instance per test, so each test gets its
    /// own empty folder.
    /// </summary>
    protected readonly string Data = Directory.CreateTempSubdirectory().FullName;
    protected readonly StringWriter Output = new StringWriter();
    protected MainScript Main;

    protected void Start(bool online)
    {
        Console.SetOut(Output);
        Application.persistentDataPath = Data;
        Application.internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        // Each call builds a new scene, and Main then refers to the new one.
        Main = Program.BuildScene().GetComponent<MainScript>();
    }

    // What an earlier online run leaves: the list, the pictures and the given bundles.
    protected void Cache(params string[] bundles)
    {
        Directory.CreateDirectory(Data + "/xml");
        // File.Copy without overwrite throws if the file already exists, so Cache has to run at
        // most once per test and before any start writes the list.
        File.Copy(Content + "/Xml/List.xml", Data + "/xml/List.xml");
        Directory.CreateDirectory(Data + "/AssetBundles");
        foreach (string bundle in bundles) File.Copy(Content + "/AndroidAssetBundles/" + bundle, Data + "/AssetBundles/" + bundle);
        Directory.CreateDirectory(Data + "/Images");
        foreach (string picture in Directory.GetFiles(Content + "/Images")) File.Copy(picture, Data + "/Images/" + Path.GetFileName(picture));
    }

    protected static void Until(Func<bool> done)
    {
        // Runs frames until the condition holds or five seconds pass. The condition is then
        // asserted once more so that a timeout fails the test.
        for (DateTime end = DateTime.Now.AddSeconds(5); !done() && DateTime.Now < end;) Program.Frames(0);
        Assert.True(done());
    }

    protected static void Click(string name, string method, object arg = null) { GameObject.Find(name).SendMessage(method, arg); }
    protected static void Type(string name, string text) { GameObject.Find(name).GetComponent<Text>().text = text; }
    /// <summary>
    /// Returns null instead of throwing when nothing has the name, so Until conditions can poll for
    /// objects that do not exist yet.
    /// </summary>
    protected static string Text(string name) { return GameObject.Find(name)?.GetComponent<Text>().text; }
    protected static string Sprite(string name) { return GameObject.Find(name).GetComponent<Image>().sprite.name; }
    // The item is there and its tap is wired.
    protected static bool Listed(string name) { return GameObject.Find(name)?.GetComponent<ItemAttribute>().node != null; }
    protected static void OpenJournal(string journal, string issue)
    {
        Click(journal, "OnItemClick");
        Until(() => Listed(issue));
    }

    protected static int Items(string tag) { return GameObject.FindGameObjectsWithTag(tag).Length; }

    protected static void Escape()
    {
        // Running one frame after the key press lets the scene handle it before the caller checks
        // the result.
        Input.Press(KeyCode.Escape);
        Program.Frames(0);
    }
}
