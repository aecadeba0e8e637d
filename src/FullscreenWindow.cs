/*
 * Prepares and then applies a borderless full-screen window for the game client on one monitor.
 * Configure runs before launch: it checks the monitor size, writes it into the launch arguments,
 * and patches the game's option file after making a one-time backup. Apply runs after the process
 * starts: it polls for a settled main window, then replaces the window's frame styles and
 * stretches it over the monitor rectangle.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public static class FullscreenWindow
{
    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr window, int index);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr window, int index, int value);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(
        IntPtr window, IntPtr after, int x, int y, int width, int height, uint flags);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr window);

    public static void Configure(string root, ProcessStartInfo info, Rectangle monitor)
    {
        // The limits are checked before anything is changed, so an unsupported monitor leaves both
        // the arguments and the option file untouched.
        if (monitor.Width < 640 || monitor.Height < 480 ||
            monitor.Width > 7680 || monitor.Height > 4320)
            throw new IOException("Разрешение монитора не поддерживается клиентом.");
        // Only the number pair directly after " -FromLauncher " is replaced, so "-FromLauncher
        // 1024/768" becomes "1920/1080" on a 1920x1080 monitor; if the pattern is absent, the
        // arguments stay as they were.
        info.Arguments = Regex.Replace(
            info.Arguments,
            @"(?<= -FromLauncher )\d+/\d+",
            monitor.Width + "/" + monitor.Height);

        string option = Path.Combine(root, "User/OPTION.USER");
        // With no option file, only the launch arguments are changed.
        if (!File.Exists(option))
            return;
        byte[] payload = File.ReadAllBytes(option);
        // The size and header checks come before the backup and the byte writes, so a file that
        // fails them is never copied or modified.
        if (payload.Length < 200 ||
            BitConverter.ToInt32(payload, 0) != 53 ||
            BitConverter.ToInt32(payload, 4) != 184)
            throw new IOException("Некорректный файл User/OPTION.USER. Сохраните " +
                "его копию и сбросьте настройки игры.");
        string baseline = option + ".before-fullscreen-window";
        // The backup is made only once, so later runs keep the first copy and do not overwrite it
        // with an already patched file.
        if (!File.Exists(baseline))
            File.Copy(option, baseline);
        payload[16] = 1;
        Array.Copy(BitConverter.GetBytes(monitor.Width), 0, payload, 20, 4);
        Array.Copy(BitConverter.GetBytes(monitor.Height), 0, payload, 24, 4);
        // A unique temporary name keeps the write off the live file until File.Replace swaps it
        // in, so a failed write leaves the old file in place.
        string candidate = option + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            File.WriteAllBytes(candidate, payload);
            File.Replace(candidate, option, null);
        }
        finally
        {
            // After a successful Replace the temporary file is gone; this step only cleans up when
            // the write or the swap fails.
            if (File.Exists(candidate))
                File.Delete(candidate);
        }
    }

    public static async Task Apply(Process process, Rectangle monitor)
    {
        IntPtr previous = IntPtr.Zero;
        // Polls about every 100 ms, up to 200 times, which gives the window roughly 20 seconds to
        // appear.
        for (int attempt = 0; attempt < 200; attempt++)
        {
            // If the game has already exited, the method returns without an error.
            if (process.HasExited)
                return;
            process.Refresh();
            IntPtr window = process.MainWindowHandle;
            // The same non-zero handle has to be seen on two polls in a row, and the window must
            // not be minimized; the first poll only records a candidate.
            if (window != IntPtr.Zero && window == previous && !IsIconic(window))
            {
                int style = GetWindowLong(window, -16);
                // Clears the caption and frame bits of the standard window style and sets the
                // popup bit, which removes the border.
                SetWindowLong(window, -16, style & ~0x00CF0000 | unchecked((int)0x80000000));
                SetWindowLong(window, -20, GetWindowLong(window, -20) & unchecked((int)0xFFFFFCFE));
                // The style changes are applied together with the move and resize in this call.
                if (!SetWindowPos(window, IntPtr.Zero, monitor.X, monitor.Y,
                    monitor.Width, monitor.Height, 0x0034))
                    throw new IOException("Не удалось установить полноэкранное окно.");
                return;
            }
            previous = window;
            await Task.Delay(100);
        }
        throw new IOException("Окно игры ещё не готово. Перезапустите игру или " +
            "отключите полноэкранное окно.");
    }
}
