/*
 * A Windows Forms launcher that starts an installed Battlefield 2 and points it at a fixed server.
 * Main builds a two-column form and prefills the folder box from FindGame, which searches the
 * registry. The browse dialog and the patch link only act on that form. Launch checks the folder
 * with IsGameDirectory, starts BF2.exe using the settings from GameProcess, and closes the form
 * once the process has started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

internal static class Launcher
{
    /// <summary>
    /// ServerIp and ServerPort feed both the label at the top of the form and the join arguments in
    /// GameProcess, so changing either one changes both places.
    /// </summary>
    internal const string ServerIp = "203.0.113.70";
    internal const string ServerPort = "16567";
    private const string PatchGuide = "https://www.bf2hub.com/kb/patching-bf2";
    private const string WindowTitle = "PRILARA · Battlefield 2 Co-op";

    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        // The box is prefilled with the detected install folder, or left empty when FindGame
        // returns null.
        TextBox path = new TextBox { Dock = DockStyle.Fill, Text = FindGame() ?? string.Empty };
        Button browse = new Button { Text = "Обзор…", AutoSize = true, Anchor = AnchorStyles.Right };
        Button launch = new Button { Text = "Подключиться", AutoSize = true };
        LinkLabel patch = new LinkLabel { Text = "Как обновить игру до 1.50", AutoSize = true };
        TableLayoutPanel layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(14),
            ColumnCount = 2
        };
        // The first column takes all spare width for the path box, and the second shrinks to fit
        // the browse button.
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

        using (Form form = new Form())
        {
            form.Text = WindowTitle;
            form.ClientSize = new System.Drawing.Size(496, 224);
            form.MinimumSize = new System.Drawing.Size(430, 258);
            form.StartPosition = FormStartPosition.CenterScreen;
            // Pressing Enter anywhere on the form clicks the launch button.
            form.AcceptButton = launch;
            form.Controls.Add(layout);

            AddRow(layout, new Label { AutoSize = true, Text = "Сервер " + ServerIp + ":" + ServerPort }, 0);
            AddRow(layout, new Label
            {
                AutoSize = true,
                Text = "Требуется установленная Battlefield 2 версии 1.50. Укажите папку игры.",
                Margin = new Padding(3, 9, 3, 6)
            }, 1);
            layout.Controls.Add(path, 0, 2);
            layout.Controls.Add(browse, 1, 2);
            AddRow(layout, patch, 3);
            AddRow(layout, new Label
            {
                AutoSize = true,
                Margin = new Padding(3, 8, 3, 8),
                Text = "Если игра откроется в меню, выберите «Подключение по IP»\n" +
                       "и введите указанные выше адрес и порт."
            }, 4);
            AddRow(layout, launch, 5);

            browse.Click += delegate
            {
                // The dialog opens at whatever folder the box currently holds, and the box changes
                // only when the user confirms with OK.
                using (FolderBrowserDialog dialog = new FolderBrowserDialog
                {
                    Description = "Выберите папку, в которой находится BF2.exe",
                    ShowNewFolderButton = false,
                    SelectedPath = path.Text
                })
                {
                    if (dialog.ShowDialog(form) == DialogResult.OK)
                    {
                        path.Text = dialog.SelectedPath;
                    }
                }
            };

            patch.LinkClicked += delegate
            {
                try
                {
                    // The guide opens through the shell in the default browser. If that throws
                    // Win32Exception, the address is shown in a message box instead.
                    Process.Start(new ProcessStartInfo(PatchGuide) { UseShellExecute = true });
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    MessageBox.Show(form, PatchGuide, "Обновление Battlefield 2");
                }
            };

            launch.Click += delegate
            {
                // Surrounding spaces and quotes are removed first, so a pasted "C:\Games\BF2" with
                // its quotes becomes C:\Games\BF2.
                string directory = path.Text.Trim().Trim('"');
                if (!IsGameDirectory(directory))
                {
                    MessageBox.Show(form,
                        "Выберите папку с BF2.exe и файлами установленной Battlefield 2.",
                        WindowTitle);
                    return;
                }

                try
                {
                    // The using block only releases the Process object. The game itself keeps
                    // running.
                    using (Process.Start(GameProcess(directory)))
                    {
                    }
                    // Closing the form ends Application.Run, so Main returns and the launcher
                    // exits.
                    form.Close();
                }
                catch (System.ComponentModel.Win32Exception error)
                {
                    MessageBox.Show(form, "Не удалось запустить Battlefield 2.\n" + error.Message, WindowTitle);
                }
            };

            Application.Run(form);
        }
    }

    /// <summary>
    /// Places the control in column 0 and spans it across both columns, making it a full-width row.
    /// </summary>
    private static void AddRow(TableLayoutPanel layout, Control control, int row)
    {
        layout.Controls.Add(control, 0, row);
        layout.SetColumnSpan(control, 2);
    }

    internal static bool IsGameDirectory(string directory)
    {
        if (string.IsNullOrWhiteSpace(directory))
        {
            return false;
        }

        try
        {
            // A rooted path is required, so relative text is never resolved against the launcher's
            // current directory. Both BF2.exe and the bf2 mod's client archive must exist.
            return Path.IsPathRooted(directory) &&
                   File.Exists(Path.Combine(directory, "BF2.exe")) &&
                   File.Exists(Path.Combine(directory, @"mods\bf2\Objects_client.zip"));
        }
        catch (ArgumentException)
        {
            // ArgumentException from the path calls, for example on invalid characters, counts as
            // "not a game folder".
            return false;
        }
    }

    /// <summary>
    /// The game starts in its own folder, loads the bf2 mod and is told to join ServerIp on
    /// ServerPort.
    /// </summary>
    internal static ProcessStartInfo GameProcess(string directory)
    {
        return new ProcessStartInfo
        {
            FileName = Path.Combine(directory, "BF2.exe"),
            WorkingDirectory = directory,
            Arguments = "+menu 1 +modPath mods/bf2 +joinServer " +
                        ServerIp + " +port " + ServerPort,
            UseShellExecute = false
        };
    }

    internal static string FindGame()
    {
        string[] keys =
        {
            @"SOFTWARE\Electronic Arts\EA Games\Battlefield 2",
            @"SOFTWARE\Electronic Arts\Battlefield 2"
        };

        // The 32-bit view is searched before the 64-bit one, and both keys are tried in each view.
        // The first folder that passes IsGameDirectory wins.
        RegistryView[] views = { RegistryView.Registry32, RegistryView.Registry64 };
        foreach (RegistryView view in views)
        {
            using (RegistryKey registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            {
                foreach (string key in keys)
                {
                    using (RegistryKey install = registry.OpenSubKey(key))
                    {
                        if (install == null)
                        {
                            continue;
                        }
                        // "InstallDir" is preferred over "Install Dir". A non-string value becomes
                        // null through as, and IsGameDirectory rejects null.
                        string candidate = (install.GetValue("InstallDir")
                            ?? install.GetValue("Install Dir")) as string;
                        if (IsGameDirectory(candidate))
                        {
                            return candidate;
                        }
                    }
                }
            }
        }
        // Reached when no view and key pair yields a valid folder.
        return null;
    }
}
