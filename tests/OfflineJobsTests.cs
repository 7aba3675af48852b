/*
 * Runs the scene with internet reachability set to none and checks what the app does from files
 * already in the data folder: a guest start, browsing a journal, footer page switching, playing a
 * cached bundle, likes, Persian title shaping, search, links and the message panel. Most tests
 * copy the list, pictures and any named bundles through StartCached. StartCached then waits for
 * exactly two journal items before any assertion runs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityPersianPatcher;
using Xunit;

// The jobs that need no server: the app started offline on what an earlier run cached.
public class OfflineJobsTests : SceneTest
{
    /// <summary>
    /// Cache has to run before Start because the scene reads the data folder when it is built. The
    /// wait for two JournalItem objects matches the two journals in the copied list.
    /// </summary>
    void StartCached(params string[] bundles)
    {
        Cache(bundles);
        Start(false);
        Until(() => Items("JournalItem") == 2);
    }

    [Fact]
    public void StartOfflineListsTheCachedJournalsAsAGuest()
    {
        // No list is cached yet, so the guest message shows with no journal items. StartCached
        // then builds a new scene on the same data folder.
        Start(false);
        Until(() => Text("MessageText") == "You Login as a guest");
        Assert.Equal(0, Items("JournalItem"));

        StartCached();
        Assert.Equal("Nature Weekly", Text("Nature/Title"));
        Assert.Equal("Science for everyone", Text("Nature/Description"));
        Assert.NotNull(GameObject.Find("Nature/Picture").GetComponent<UnityEngine.UI.Image>().sprite.texture);
        Until(() => Text("MessageText") == "You Login as a guest");
    }

    [Fact]
    public void BrowseIntoAJournalAndBackOutToExit()
    {
        StartCached();
        OpenJournal("Danesh", "Danesh1");
        // Once the journal is open, the only objects tagged JournalItem are its two issues.
        // Sorting the names keeps the comparison independent of the order in which objects are
        // found.
        Assert.Equal(new[] { "Danesh1", "Danesh2" }, GameObject.FindGameObjectsWithTag("JournalItem").Select(g => g.name).OrderBy(n => n));
        // No bundle was cached for this issue, so it offers Download rather than Play.
        Assert.Equal("Download", Sprite("Danesh1/DownloadPlay"));

        // Each Escape goes back one level: from issues to journals, then from journals to the exit
        // page, and a third press closes the exit page.
        Escape();
        Until(() => GameObject.Find("Danesh") != null && GameObject.Find("Danesh1") == null);
        Escape();
        Assert.True(Main.ExitPage.activeSelf);
        Escape();
        Assert.False(Main.ExitPage.activeSelf);

        // The handler is removed right after the click so it cannot fire during later tests, which
        // share the static Application.
        bool quit = false;
        System.Action quitting = () => quit = true;
        Application.quitting += quitting;
        Click("ScriptController", "Exit");
        Application.quitting -= quitting;
        Assert.True(quit);
    }

    [Fact]
    public void FooterButtonsSwitchPagesAndEscapeGoesHome()
    {
        Start(false);
        // Only the pressed footer button shows its On sprite, and every other button switches to
        // Off.
        Click("ScriptController", "Favorit");
        Assert.True(Main.FavPage.activeSelf);
        Assert.False(Main.JournalListPage.activeSelf);
        Assert.Equal(new[] { "HomeOff", "ProfileOff", "KTOff", "AboutOff", "FavoritOn" },
            new[] { "HomeBTN", "ProfileBTN", "KTBTN", "AboutBTN", "FavBTN" }.Select(Sprite));

        Click("ScriptController", "Contact");
        Assert.True(Main.ContactPage.activeSelf);
        Assert.Equal(new[] { "AboutOn", "FavoritOff" }, new[] { "AboutBTN", "FavBTN" }.Select(Sprite));

        // Escape from a footer page returns to the journal list and lights the home button again.
        Escape();
        Assert.True(Main.JournalListPage.activeSelf);
        Assert.False(Main.ContactPage.activeSelf);
        Assert.Equal("HomeOn", Sprite("HomeBTN"));
    }

    [Fact]
    public void TapOnADownloadedIssueLoadsItsLevel()
    {
        // Caching the Danesh1 bundle is what turns its button to Play, unlike the Download sprite
        // seen in the browsing test.
        StartCached("Danesh1");
        OpenJournal("Danesh", "Danesh1");
        Assert.Equal("Play", Sprite("Danesh1/DownloadPlay"));
        Click("Danesh1", "OnItemClick");
        // The level load can only be seen in console output, which Start redirected into Output.
        Until(() => Output.ToString().Contains("Loaded level Danesh1"));
    }

    [Fact]
    public void LikeFlipsItsSpriteBothWays()
    {
        StartCached();
        OpenJournal("Danesh", "Danesh1");
        // Each LikeStatus message toggles the state, so the second click returns the sprite to
        // Unliked.
        Click("Danesh1/LikeBTN", "LikeStatus");
        Assert.Equal("Liked", Sprite("Danesh1/LikeBTN"));
        Click("Danesh1/LikeBTN", "LikeStatus");
        Assert.Equal("Unliked", Sprite("Danesh1/LikeBTN"));
    }

    [Fact]
    public void PersianTitlesAreJoinedInVisualOrderAndEnglishOnesStayAsWritten()
    {
        StartCached();
        // د ا ن ش: د and ا join only backwards, so ن starts a new join and ش ends it.
        Until(() => Text("Danesh/Title") == "\uFEB6\uFEE7\uFE8D\uFEA9");
        // Latin titles are neither shaped nor reversed.
        Assert.Equal("Nature Weekly", Text("Nature/Title"));
    }

    [Fact]
    public void PatchJoinsMedialLettersAndKeepsLatinAndDigitRunsInOrder()
    {
        // The input is written in logical order as Persian, then Latin, then digits. The output
        // puts these runs in reverse order but keeps each Latin and digit run reading left to
        // right.
        Assert.Equal("12 AB \uFE96\uFBFF\uFE91", PersianCharacterPatcher.Patch("بیت AB 12"));
    }

    [Fact]
    public void SearchPrintsTheNumberOfNodesOfThatName()
    {
        StartCached();
        Click("ScriptController", "Search", "Danesh1");
        Click("ScriptController", "Search", "Unknown");
        // Each Search writes one count line. Only the last two non-blank lines are compared, so
        // earlier log lines do not matter: a known issue name gives 1 and an unknown name gives 0.
        Assert.Equal(new[] { "1", "0" }, Output.ToString().Split('\n').Select(l => l.Trim()).Where(l => l != "").TakeLast(2));
    }

    [Fact]
    public void HyperLinkOpensTheAddress()
    {
        Start(false);
        Click("ScriptController", "HyperLink", "http://example.com/contact");
        // Opening the link is checked through the line it writes to the console.
        Assert.Contains("OpenURL: http://example.com/contact", Output.ToString());
    }

    [Fact]
    public void MessageVisibilityHidesAndShowsThePanel()
    {
        Start(false);
        // The bool travels as the SendMessage argument and sets the panel active or inactive.
        Click("ScriptController", "MessageVisibility", true);
        Assert.True(Main.MessagePanel.activeSelf);
        Click("ScriptController", "MessageVisibility", false);
        Assert.False(Main.MessagePanel.activeSelf);
    }
}
