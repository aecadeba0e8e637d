/*
 * Short example that plays the launcher's part: it saves and loads the account's session, prepares
 * the game's launch for a borderless full-screen window, starts the game and applies the window.
 * Usage: Example ROOT WIDTH HEIGHT GAME "GAME ARGUMENTS" [ACCOUNT SESSION]
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

public static class Example
{
    public static async Task<int> Main(string[] args)
    {
        string root = args[0];
        var monitor = new Rectangle(0, 0, int.Parse(args[1]), int.Parse(args[2]));
        string path = Path.Combine(root, "User/launcher.session");
        if (args.Length >= 7)
            LauncherSessionStore.Save(path, root, args[5], args[6]);
        var stored = LauncherSessionStore.Load(path, root);
        if (stored != null)
        {
            Console.WriteLine("Сохранённая сессия: " + stored["account"]);
        }
        else
        {
            Console.WriteLine("Сохранённой сессии нет.");
            LauncherSessionStore.Delete(path);
        }
        var info = new ProcessStartInfo(args[3], args[4]) { UseShellExecute = false };
        try
        {
            FullscreenWindow.Configure(root, info, monitor);
            Console.WriteLine("Аргументы запуска: " + info.Arguments);
            if (File.Exists(Path.Combine(root, "User/OPTION.USER")))
                Console.WriteLine("Файл User/OPTION.USER изменён.");
            using (Process process = Process.Start(info))
            {
                await FullscreenWindow.Apply(process, monitor);
                Console.WriteLine(process.HasExited
                    ? "Игра завершилась."
                    : "Окно игры развёрнуто на весь экран.");
            }
        }
        catch (IOException error)
        {
            Console.WriteLine(error.Message);
            return 1;
        }
        return 0;
    }
}
