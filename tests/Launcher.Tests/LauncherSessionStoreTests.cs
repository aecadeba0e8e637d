/*
 * Tests of LauncherSessionStore: a saved session loads back under its scope, Load refuses what it
 * must treat as no session, and Delete removes the file without failing on an absent one.
 */
using System;
using System.IO;
using Xunit;

public sealed class LauncherSessionStoreTests : IDisposable
{
    /// <summary>
    /// This is a 22-character session of letters, '-' and '_'; adding one more character makes Load
    /// refuse it.
    /// </summary>
    private const string Session = "abcdefghijklmnopqrst-_";

    /// <summary>
    /// Each test gets a fresh root, and the constructor creates no folder in it.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string path;

    public LauncherSessionStoreTests()
    {
        path = Path.Combine(root, "User", "launcher.session");
    }

    public void Dispose()
    {
        // Checked because a test that never saves may leave the root absent.
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }

    [Fact]
    public void SaveThenLoadReturnsTheLastSavedSession()
    {
        LauncherSessionStore.Save(path, root, "first_player", Session);
        // The second save replaces the first, so Load must return only player_1's values.
        LauncherSessionStore.Save(path, root, "player_1", "0123456789abcdefghijkl");

        var values = LauncherSessionStore.Load(path, root);

        Assert.Equal("player_1", values["account"]);
        Assert.Equal("0123456789abcdefghijkl", values["session"]);
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(path), "*.tmp"));
    }

    [Fact]
    public void LoadReturnsNullForAnotherScopeAWrongShapeOrAMissingFile()
    {
        Assert.Null(LauncherSessionStore.Load(path, root));

        LauncherSessionStore.Save(path, root, "player_1", Session);
        // Reading the same file with a different root returns null, so the root is part of what a
        // saved session is bound to.
        Assert.Null(LauncherSessionStore.Load(path, root + "/other"));

        // A two-character account is refused on load.
        LauncherSessionStore.Save(path, root, "pl", Session);
        Assert.Null(LauncherSessionStore.Load(path, root));

        LauncherSessionStore.Save(path, root, "player_1", Session + "x");
        Assert.Null(LauncherSessionStore.Load(path, root));
    }

    [Fact]
    public void DeleteRemovesTheFileAndIgnoresAnAbsentOne()
    {
        LauncherSessionStore.Save(path, root, "player_1", Session);

        LauncherSessionStore.Delete(path);
        // A second Delete on the now absent file must not throw.
        LauncherSessionStore.Delete(path);

        Assert.False(File.Exists(path));
    }
}
