/*
 * Tests of FullscreenWindow: Configure's patch of the launch arguments and the option file with
 * its refusals, and Apply's two ends that can be reached without a Windows window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Xunit;

public sealed class FullscreenWindowTests : IDisposable
{
    /// <summary>
    /// Each test instance gets a fresh folder under the temp path, so files one test writes never
    /// reach another.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string option;

    public FullscreenWindowTests()
    {
        option = Path.Combine(root, "User", "OPTION.USER");
        // Only the User folder is created. Tests that need the option file write it themselves,
        // and one test relies on the folder staying empty.
        Directory.CreateDirectory(Path.GetDirectoryName(option));
    }

    public void Dispose()
    {
        // The recursive delete needs no existence check here, because the constructor always
        // created the folder.
        Directory.Delete(root, true);
    }

    /// <summary>
    /// Fills the body with i % 251, so in 200 bytes every value differs and any moved or
    /// overwritten byte shows up; then it puts the two header integers at offsets 0 and 4.
    /// </summary>
    private static byte[] OptionFile(int length, int first, int second)
    {
        byte[] payload = new byte[length];
        for (int i = 0; i < length; i++)
            payload[i] = (byte)(i % 251);
        Array.Copy(BitConverter.GetBytes(first), 0, payload, 0, 4);
        Array.Copy(BitConverter.GetBytes(second), 0, payload, 4, 4);
        return payload;
    }

    private static ProcessStartInfo Start()
    {
        // Configure is expected to replace the 1024/768 after -FromLauncher and pass the other
        // arguments through unchanged.
        return new ProcessStartInfo("game.exe", "start -FromLauncher 1024/768 -Other 1");
    }

    [Fact]
    public void ConfigurePatchesArgumentsAndOptionFileAndKeepsTheFirstBackup()
    {
        byte[] original = OptionFile(200, 53, 184);
        File.WriteAllBytes(option, original);
        ProcessStartInfo info = Start();

        FullscreenWindow.Configure(root, info, new Rectangle(0, 0, 1920, 1080));

        Assert.Equal("start -FromLauncher 1920/1080 -Other 1", info.Arguments);
        byte[] patched = File.ReadAllBytes(option);
        // Configure sets byte 16 to 1 and writes the monitor's width and height as integers at
        // offsets 20 and 24.
        Assert.Equal(1, patched[16]);
        Assert.Equal(1920, BitConverter.ToInt32(patched, 20));
        Assert.Equal(1080, BitConverter.ToInt32(patched, 24));
        for (int i = 0; i < original.Length; i++)
        {
            // Every byte outside offset 16 and the range 20–27 must keep its original value.
            if (i != 16 && (i < 20 || i >= 28))
                Assert.Equal(original[i], patched[i]);
        }
        Assert.Equal(original, File.ReadAllBytes(option + ".before-fullscreen-window"));
        // No temporary file may be left beside the option file after the write.
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(option), "*.tmp"));

        FullscreenWindow.Configure(root, Start(), new Rectangle(0, 0, 2560, 1440));

        Assert.Equal(2560, BitConverter.ToInt32(File.ReadAllBytes(option), 20));
        // The second call writes 2560, yet the backup still holds the first original bytes, not
        // the already patched file.
        Assert.Equal(original, File.ReadAllBytes(option + ".before-fullscreen-window"));
    }

    [Fact]
    public void ConfigureRefusesAnUnsupportedMonitorBeforeChangingAnything()
    {
        byte[] original = OptionFile(200, 53, 184);
        File.WriteAllBytes(option, original);
        ProcessStartInfo info = Start();

        // A 320×200 monitor must raise IOException before the arguments, the option file or any
        // backup are touched.
        Assert.Throws<IOException>(() =>
            FullscreenWindow.Configure(root, info, new Rectangle(0, 0, 320, 200)));

        Assert.Equal("start -FromLauncher 1024/768 -Other 1", info.Arguments);
        Assert.Equal(original, File.ReadAllBytes(option));
        Assert.False(File.Exists(option + ".before-fullscreen-window"));
    }

    /// <summary>
    /// Each row differs from the accepted file (200 bytes, 53, 184) in one point: one byte shorter,
    /// or a second header value one higher.
    /// </summary>
    [Theory]
    [InlineData(199, 53, 184)]
    [InlineData(200, 53, 185)]
    public void ConfigureRefusesAMalformedOptionFileWithoutTouchingIt(
        int length, int first, int second)
    {
        byte[] original = OptionFile(length, first, second);
        File.WriteAllBytes(option, original);

        Assert.Throws<IOException>(() =>
            FullscreenWindow.Configure(root, Start(), new Rectangle(0, 0, 1920, 1080)));

        Assert.Equal(original, File.ReadAllBytes(option));
        Assert.False(File.Exists(option + ".before-fullscreen-window"));
    }

    [Fact]
    public void ConfigureWithoutAnOptionFileChangesOnlyTheArguments()
    {
        ProcessStartInfo info = Start();

        FullscreenWindow.Configure(root, info, new Rectangle(0, 0, 1920, 1080));

        Assert.Equal("start -FromLauncher 1920/1080 -Other 1", info.Arguments);
        // Without an option file no backup or temporary file appears, so the User folder stays
        // empty.
        Assert.Empty(Directory.GetFileSystemEntries(Path.GetDirectoryName(option)));
    }

    [Fact]
    public async Task ApplyReturnsWhenTheGameHasAlreadyExited()
    {
        var info = new ProcessStartInfo("/bin/sh", "-c \"exit 0\"") { UseShellExecute = false };
        using (Process process = Process.Start(info))
        {
            // Waiting first makes sure the process has ended before Apply sees it; the test passes
            // if Apply returns without throwing.
            process.WaitForExit();
            await FullscreenWindow.Apply(process, new Rectangle(0, 0, 1920, 1080));
        }
    }

    [Fact]
    public async Task ApplyThrowsWhenTheWindowNeverAppears()
    {
        // Under Mono the running test process has no main window handle, so every poll fails.
        await Assert.ThrowsAsync<IOException>(() =>
            FullscreenWindow.Apply(Process.GetCurrentProcess(), new Rectangle(0, 0, 1920, 1080)));
    }
}
