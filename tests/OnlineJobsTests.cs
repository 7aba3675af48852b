/*
 * Runs the account, list, download and favourites flows against a server built by Server.Create
 * inside this process, on a loopback port chosen by the system. The server starts once, when the
 * class is first used, and the app reaches it because HttpClient.DefaultProxy points at it,
 * whatever host a request names. Tests move the proxy to an unreachable address or to a listener
 * that never replies to cause failures and stalls. They also write the saved account file before
 * Start to test automatic sign-in.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The jobs that talk to the servers: the server stand-in runs in this process, reached as a proxy.
public class OnlineJobsTests : SceneTest
{
    /// <summary>
    /// The field is static so one server serves every test in the class. A test that points
    /// DefaultProxy elsewhere gets it back through StartOnline.
    /// </summary>
    static readonly IWebProxy ServerProxy = StartServer();

    static IWebProxy StartServer()
    {
        // Port 0 lets the system choose a free port, which app.Urls reports once StartAsync has
        // completed.
        Microsoft.AspNetCore.Builder.WebApplication app = Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
        app.StartAsync().Wait();
        // The first bound address becomes the proxy. Assigning it to DefaultProxy here also makes
        // it active for the first test.
        return HttpClient.DefaultProxy = new WebProxy(app.Urls.First());
    }

    /// <summary>
    /// A non-null user is written as the saved account before the scene starts, in the
    /// email:password:nickname form that sign-in itself writes.
    /// </summary>
    void StartOnline(string user = null)
    {
        if (user != null)
        {
            Directory.CreateDirectory(Data + "/UserAcount");
            File.WriteAllText(Data + "/UserAcount/user.txt", user);
        }
        // The proxy is reset on every call because an earlier step may have left it on an
        // unreachable address.
        HttpClient.DefaultProxy = ServerProxy;
        Start(true);
    }

    /// <summary>
    /// Clearing the message first means the wait only passes on text this click produced, even if
    /// the expected text was already showing.
    /// </summary>
    void Submit(string method, string expected)
    {
        Type("MessageText", "");
        Click("ScriptController", method);
        Until(() => Text("MessageText") == expected);
    }

    [Fact]
    public void StartOnlineDownloadsAndCachesTheList()
    {
        StartOnline();
        // Mobile data is as online as a local network.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Until(() => Items("JournalItem") == 2 && Text("MessageText") == "Please Sign-In or Sign-Up");
        // The downloaded list and pictures land in the same folders that Cache fills for the
        // offline tests.
        Assert.True(File.Exists(Data + "/xml/List.xml"));
        Assert.True(File.Exists(Data + "/Images/Danesh.png"));
        Assert.True(Main.ProfilePage.activeSelf);

        // A failed list download falls back to the cached list.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
        // No request reaches a server at this address, so the list download fails and the two
        // journals come from the file the first start wrote.
        Start(true);
        Until(() => Items("JournalItem") == 2);
    }

    [Fact]
    public void SignUpChecksItsFieldsThenTheServerAddsTheAccountOnce()
    {
        StartOnline();
        Until(() => Main.ProfilePage.activeSelf);
        // Fields are checked in order (email, nick name, both passwords, then whether they match),
        // and each message appears only after the earlier fields are filled.
        Submit("SignUp", "Email field must be fill");
        Type("EmailSignUp", "new@example.com");
        Submit("SignUp", "Nick name field must be fill");
        Type("NickNameSignUp", "Newbie");
        Submit("SignUp", "Password and repaswword field must be fill");
        Type("PasswordSignUp", "abc");
        Type("RePasswordSignUp", "abd");
        Submit("SignUp", "Password and repassword must be match");
        Type("RePasswordSignUp", "abc");
        Submit("SignUp", "Your account has been created. You can sign in now.");
        // Sending the same form a second time hits the server's duplicate check, so the account is
        // added only once.
        Submit("SignUp", "This email is already registered!");
    }

    [Fact]
    public void SignInSavesTheAccountAndARestartSignsInByItself()
    {
        StartOnline();
        Until(() => Main.ProfilePage.activeSelf);
        Type("EmailSignIn", "reader@example.com");
        Type("PasswordSignIn", "wrong");
        // Three cases follow: a wrong password, an account the server reports as not activated,
        // and a valid account. Only the valid sign-in writes user.txt and switches to the journal
        // list.
        Submit("LoginBTN", "Email or Password field is wrong!");
        Type("EmailSignIn", "newcomer@example.com");
        Type("PasswordSignIn", "secret");
        Submit("LoginBTN", "Your account is not activated!");
        Assert.False(File.Exists(Data + "/UserAcount/user.txt"));
        Type("EmailSignIn", "reader@example.com");
        Submit("LoginBTN", "Welcome\nReader");
        // Trim removes any trailing newline after the colon-joined email, password and nickname.
        Assert.Equal("reader@example.com:secret:Reader", File.ReadAllText(Data + "/UserAcount/user.txt").Trim());
        Assert.True(Main.JournalListPage.activeSelf);
        Assert.False(Main.ProfilePage.activeSelf);

        // Restarting on the same data folder signs in from the saved file without any typing.
        Start(true);
        Until(() => Text("MessageText") == "Welcome\nReader");

        // An empty saved account signs no one in and leaves no loading page.
        File.WriteAllText(Data + "/UserAcount/user.txt", "");
        Start(true);
        // This runs frames for a fixed span instead of waiting on a condition, because the check
        // is that nothing appears.
        Program.Frames(1.5);
        Assert.False(Main.LoadingPage.activeSelf);
    }

    [Fact]
    public void ProfileShowsTheAccountAndSignOutForgetsIt()
    {
        StartOnline("reader@example.com:secret:Reader\n");
        Until(() => Text("MessageText") == "Welcome\nReader");
        Click("ScriptController", "Profile");
        // Trim allows for the newline that ends the saved account line.
        Until(() => Text("ProfileEmail") == "reader@example.com" && Text("ProfileNickName").Trim() == "Reader");
        Click("ScriptController", "SignOutAct");
        Assert.False(File.Exists(Data + "/UserAcount/user.txt"));
        Assert.True(Main.Entrance.activeInHierarchy);
        Assert.False(Main.ProfileUser.activeSelf);
    }

    [Fact]
    public void ForgottenPasswordSendsTheEmailAndTellsWhenTheServerIsDown()
    {
        StartOnline();
        Until(() => Main.ProfilePage.activeSelf);
        Click("ScriptController", "ForgetPassBTN");
        Assert.False(Main.Entrance.activeSelf);
        Type("MessageText", "");
        // With the email field empty no message is produced, so after a short run of frames the
        // cleared text is still empty.
        Click("ScriptController", "ResetPasswordBTN");
        Program.Frames(0.2);
        Assert.Equal("", Text("MessageText"));

        Type("EmailReset", "reader@example.com");
        Submit("ResetPasswordBTN", "A link to reset your password has been sent to your email.");
        Type("EmailReset", "nobody@example.com");
        Submit("ResetPasswordBTN", "This email is not registered!");
        // Moving the proxy to an address with no server turns the same request into the connection
        // failure message.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
        Submit("ResetPasswordBTN", "Internet Connection Failed!");

        Escape();
        Assert.True(Main.Entrance.activeSelf);
        Assert.False(Main.ForgetPanel.activeSelf);
    }

    [Fact]
    public void DownloadSavesTheBundleAndAMissingOneShowsTheMessage()
    {
        StartOnline();
        Until(() => Items("JournalItem") == 2);
        OpenJournal("Danesh", "Danesh1");
        Click("Danesh1", "OnItemClick");
        // Listed waits until the refreshed item has its node again, so the sprite and button
        // checks look at the updated item.
        Until(() => File.Exists(Data + "/AssetBundles/Danesh1") && Listed("Danesh1"));
        Assert.Equal("Play", Sprite("Danesh1/DownloadPlay"));
        Assert.True(GameObject.Find("Danesh1/LikeBTN").GetComponent<UnityEngine.UI.Image>().enabled);
        Assert.True(GameObject.Find("Danesh1/Share").GetComponent<UnityEngine.UI.Image>().enabled);

        Escape();
        Until(() => Listed("Nature"));
        OpenJournal("Nature", "Nature2");
        // Hiding the panel first lets the wait detect the message raised for the missing bundle.
        Main.MessagePanel.SetActive(false);
        Click("Nature2", "OnItemClick");
        Until(() => Main.MessagePanel.activeSelf && Listed("Nature2"));
        Assert.Equal("Download", Sprite("Nature2/DownloadPlay"));
        Assert.False(File.Exists(Data + "/AssetBundles/Nature2"));

        // A download that stalls for ten seconds is given up once: the list comes back once.
        using TcpListener stalled = new TcpListener(IPAddress.Loopback, 0);
        // The listener accepts connections but never replies, so the request hangs until the app
        // gives up.
        stalled.Start();
        HttpClient.DefaultProxy = new WebProxy("http://" + stalled.LocalEndpoint);
        Main.MessagePanel.SetActive(false);
        Click("Nature1", "OnItemClick");
        // Eleven seconds of frames passes the ten-second limit. The extra half second after the
        // message gives a second list rebuild time to appear if one happened.
        Program.Frames(11);
        Until(() => Main.MessagePanel.activeSelf);
        Program.Frames(0.5);
        Assert.Equal(2, Items("JournalItem"));
        // A download that was given up must also put the screen sleep timeout back to the system
        // setting.
        Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
    }

    [Fact]
    public void FavouritesListTheAccountsIssuesAndADownloadedOneIsLiked()
    {
        // The cached bundle makes Danesh1 count as downloaded, and that is what marks it Liked in
        // the favourites list.
        Cache("Danesh1");
        StartOnline("reader@example.com:secret:Reader\n");
        Until(() => Text("MessageText") == "Welcome\nReader");
        Click("ScriptController", "Favorit");
        Until(() => Items("FavItem") == 2 && Listed("Danesh1"));
        Assert.Equal("Liked", Sprite("FavListGrid/Danesh1/LikeBTN"));
    }
}
