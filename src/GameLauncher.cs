/*
 * Finds or creates the game folder, keeps the launcher itself current, and then either installs
 * the game or refreshes one DLL before starting the game. Main runs the steps in a fixed order.
 * The self-update check comes first and may end the process. Next, the presence of the game
 * executable picks between downloading and extracting the RAR archive, or deleting and downloading
 * the managed DLL. The launch step runs last.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Common;

public class GameLauncher
{
    /// <summary>
    /// Settings are read once from the application config when the type is first used.
    /// </summary>
    private static readonly string archiveUrl = ConfigurationManager.AppSettings["archiveUrl"];
    private static readonly string githubDllUrl = ConfigurationManager.AppSettings["githubDllUrl"];
    private static readonly string launcherUrl = ConfigurationManager.AppSettings["launcherUrl"];
    private static readonly string expectedDllHash = "cfaf1758-0e61-491b-8720-93a967957b39";

    private static readonly string gameFolderName = "882";
    private static readonly string gameExeName = "SurvivalPN.exe";
    private static readonly string dllRelativePath = Path.Combine("SurvivalPN_Data", "Managed", "Assembly-CSharp.dll");
    private static readonly string launcherFileName = "GameLauncher.exe";

    public static void Main()
    {
        string basePath = GetBasePath();
        string archivePath = Path.Combine(basePath, "882A.rar");

        // Проверяем обновления лаунчера
        CheckForLauncherUpdate();

        // GetBasePath creates the folder when none is found, so in practice this branch depends on
        // whether the executable exists.
        if (!Directory.Exists(basePath) || !File.Exists(Path.Combine(basePath, gameExeName)))
        {
            Console.WriteLine("Игра не найдена. Скачиваем...");
            DownloadGame(archivePath);
            ExtractGame(archivePath, basePath);
        }
        else
        {
            Console.WriteLine("Игра найдена. Обновляем DLL...");
            // Old DLLs are deleted under Games on every drive, but the new one is written only
            // under basePath.
            RemoveOldDlls();
            DownloadDll(Path.Combine(basePath, dllRelativePath));
        }

        StartGame(basePath);
    }

    private static string GetBasePath()
    {
        // Drives are checked in the order GetLogicalDrives returns them, and the first match wins.
        // For example, if both C:\ and D:\ have the folder, C:\Games\882 is used.
        foreach (string drive in Directory.GetLogicalDrives())
        {
            string gamePath = Path.Combine(drive, "Games", gameFolderName);
            if (Directory.Exists(gamePath)) return gamePath;
        }

        // When no drive has the folder, it is created on the first logical drive.
        string defaultPath = Path.Combine(Directory.GetLogicalDrives()[0], "Games", gameFolderName);
        Directory.CreateDirectory(defaultPath);
        return defaultPath;
    }

    private static void DownloadGame(string archivePath)
    {
        using (WebClient client = new WebClient())
        {
            client.DownloadFile(archiveUrl, archivePath);
        }
    }

    private static void ExtractGame(string archivePath, string basePath)
    {
        using (var archive = RarArchive.Open(archivePath))
        {
            foreach (var entry in archive.Entries)
            {
                if (!entry.IsDirectory)
                {
                    // GetFullPath resolves ".." segments, so an entry such as "..\x.dll" ends up
                    // outside basePath. The prefix check includes the trailing separator and skips
                    // any entry that does not land inside the folder.
                    string destination = Path.GetFullPath(Path.Combine(basePath, entry.Key));
                    if (!destination.StartsWith(Path.GetFullPath(basePath) + Path.DirectorySeparatorChar, StringComparison.Ordinal)) continue;
                    // Parent folders are created first because each entry is written to its own
                    // file path.
                    Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    entry.WriteToFile(destination, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                }
            }
        }
    }

    private static void RemoveOldDlls()
    {
        foreach (string drive in Directory.GetLogicalDrives())
        {
            string dllPath = Path.Combine(drive, "Games", gameFolderName, dllRelativePath);
            if (File.Exists(dllPath))
            {
                Console.WriteLine("Удаляем старую DLL: " + dllPath);
                File.Delete(dllPath);
            }
        }
    }

    private static void DownloadDll(string dllPath)
    {
        using (WebClient client = new WebClient())
        {
            client.DownloadFile(githubDllUrl, dllPath);
        }
    }

    private static void CheckForLauncherUpdate()
    {
        string launcherPath = Assembly.GetEntryAssembly().Location;
        string newLauncherPath = launcherPath + ".new";

        // Скачиваем новую версию
        using (WebClient client = new WebClient())
        {
            // The full launcher is downloaded on every start so it can be compared with the
            // running copy.
            client.DownloadFile(launcherUrl, newLauncherPath);
        }

        // If the bytes are identical, the launcher is already current, and the temporary copy is
        // removed.
        if (File.ReadAllBytes(newLauncherPath).SequenceEqual(File.ReadAllBytes(launcherPath)))
        {
            File.Delete(newLauncherPath);
            return;
        }

        // Запускаем cmd для замены старого лаунчера и перезапуска
        ProcessStartInfo startInfo = new ProcessStartInfo();
        startInfo.FileName = "cmd";
        // The timeout gives this process time to exit and release its executable. The move then
        // replaces the old file, and start relaunches it. Exit(0) directly after the start call is
        // what frees the file in time.
        startInfo.Arguments = "/C timeout 1 & move /Y \"" + newLauncherPath + "\" \"" + launcherPath + "\" & start \"\" \"" + launcherPath + "\"";
        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
        startInfo.CreateNoWindow = true;

        Process.Start(startInfo);
        Environment.Exit(0);
    }

    private static void StartGame(string basePath)
    {
        string gamePath = Path.Combine(basePath, gameExeName);
        // If extraction did not produce the executable, an error is printed instead of starting
        // the game.
        if (File.Exists(gamePath))
        {
            Process.Start(gamePath);
        }
        else
        {
            Console.WriteLine("Ошибка: Не удалось найти исполняемый файл игры.");
        }
    }
}
