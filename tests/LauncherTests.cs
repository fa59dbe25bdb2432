/*
 * Tests the launcher's check for a game folder, its registry search for the install, and the
 * process start it builds for joining a server. xUnit makes a new instance for each test, so each
 * test gets its own random folder under the temp path, and Dispose deletes it. GameFolder lays out
 * a game folder there and can leave out the objects zip. The last test runs the copied BF2.exe and
 * reads its single output line of folder and arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

public class LauncherTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public void Dispose()
    {
        // The recursive delete also removes the registry files that FindGame's test writes under
        // root.
        Directory.Delete(root, true);
    }

    // Lays out a game folder with the stand-in's BF2.exe, built beside the tests.
    private string GameFolder(string name, bool withObjects)
    {
        string directory = Path.Combine(root, name);
        Directory.CreateDirectory(Path.Combine(directory, "mods", "bf2"));
        // BF2.exe must be copied to the test output folder, or File.Copy throws here.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BF2.exe"), Path.Combine(directory, "BF2.exe"));
        if (withObjects)
        {
            File.WriteAllBytes(Path.Combine(directory, "mods", "bf2", "Objects_client.zip"), new byte[0]);
        }
        return directory;
    }

    [Fact]
    public void IsGameDirectoryNeedsARootedFolderWithBothFiles()
    {
        string game = GameFolder("game", true);
        Assert.True(Launcher.IsGameDirectory(game));
        Assert.False(Launcher.IsGameDirectory(string.Empty));
        Assert.False(Launcher.IsGameDirectory(GameFolder("no objects", false)));

        // The relative name would find both files from here, yet it is refused.
        string current = Environment.CurrentDirectory;
        // The current directory is shared by the whole process, so the finally block restores it.
        Environment.CurrentDirectory = root;
        try
        {
            Assert.False(Launcher.IsGameDirectory("./game"));
        }
        finally
        {
            Environment.CurrentDirectory = current;
        }
    }

    [Fact]
    public void FindGameSkipsAFailingKeyAndReadsInstallDirWithASpace()
    {
        // Mono keeps LocalMachine in files; this points it at the test's own folder.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
        // No keys exist yet, so FindGame finds nothing and returns null.
        Assert.Null(Launcher.FindGame());

        string game = GameFolder("game", true);
        using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
        {
            using (RegistryKey first = machine.CreateSubKey(@"SOFTWARE\Electronic Arts\EA Games\Battlefield 2"))
            {
                // This key leads to a folder with no objects zip, so FindGame must pass over it
                // and read the second key's "Install Dir" value, whose name has a space.
                first.SetValue("InstallDir", GameFolder("no objects", false));
            }
            using (RegistryKey second = machine.CreateSubKey(@"SOFTWARE\Electronic Arts\Battlefield 2"))
            {
                second.SetValue("Install Dir", game);
            }
        }
        Assert.Equal(game, Launcher.FindGame());
    }

    [Fact]
    public void ConnectStartsBF2InTheGameFolderWithTheServerArguments()
    {
        string game = GameFolder("game", true);
        Assert.True(Launcher.IsGameDirectory(game));

        ProcessStartInfo start = Launcher.GameProcess(game);
        Assert.Equal(Path.Combine(game, "BF2.exe"), start.FileName);
        Assert.False(start.UseShellExecute);
        // Redirecting output requires UseShellExecute to be false, which the line above asserts.
        start.RedirectStandardOutput = true;
        using (Process process = Process.Start(start))
        {
            // Reading all output before WaitForExit keeps a full pipe from stalling both
            // processes.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Trim drops WriteLine's newline, and the leading folder shows that the process
            // started in the game folder.
            Assert.Equal(game + " +menu 1 +modPath mods/bf2 +joinServer 203.0.113.70 +port 16567", output.Trim());
        }
    }
}
