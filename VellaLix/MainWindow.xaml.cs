/*
 * Drives the launcher window. On construction it loads news, checks the update manifest, starts a
 * background server probe and begins spawning decorative particles, while the Loaded handler fills
 * the events panel. The update pass compares each manifest entry's SHA-256 with the local file,
 * downloads mismatches, and hands off to a separate updater executable when the launcher itself is
 * out of date. The start button stays disabled until that pass succeeds. Launching writes the
 * launcher PID and a random token into a named shared-memory block, starts main.exe and waits on a
 * named event before closing the launcher.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Security;
using System.Media;
using System.Windows.Threading;
using VellaLix.Windows;
using VellaLix.Properties;
using System.Windows.Controls;

namespace VellaLix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Host probed by PingIpPort on TCP port 44405; the URLs below use the same host.
        /// </summary>
        private static readonly string ip = "game-server.example";
        /// <summary>
        /// Manifest file names are appended to this base, both for regular downloads and for the
        /// updater executable.
        /// </summary>
        private static readonly string BaseUrl = "https://game-server.example/files/";
        private static readonly string UpdateUrl = BaseUrl + "update.json";
        private static readonly string eventsUrl = "https://game-server.example/launcher/getEvents";
        /// <summary>
        /// Read once when the type is initialized; newsUrl is built from it here and rebuilt by
        /// AtualizarNoticia.
        /// </summary>
        private static readonly string language = Config.CarregarLanguage();
        private static string newsUrl = $"https://game-server.example/launcher/getNews/{language}";

        /// <summary>
        /// Null whenever no settings window is open; the Closed handler resets it.
        /// </summary>
        private Config configWindow;
        private DispatcherTimer _particleTimer;
        /// <summary>
        /// Used only by the particle code, which runs on the UI thread.
        /// </summary>
        private readonly Random _rng = new Random();

        public MainWindow()
        {
            InitializeComponent();
            CarregarNoticias();
            // StartUpdateProcess is async void and returns at its first await, so the disable on
            // the next line runs before the update pass can enable the button again.
            StartUpdateProcess();
            btnStartMain.IsEnabled = false;
            // Starts an endless background probe loop; nothing here stops it.
            PingIpPort();
            Loaded += MainWindow_Loaded;
            IniciarParticulas();
        }

        /// <summary>
        /// Any failure while loading events is swallowed, and the events panel is left as it is.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var eventosManager = new EventosManager(EventContainer, eventsUrl);
                await eventosManager.InicializarAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cheap check before deserializing: only text whose first non-whitespace character is '['
        /// or '{' passes. A body such as "&lt;html&gt;..." yields false, so callers fall back
        /// without a JsonException.
        /// </summary>
        private static bool PareceJson(string? conteudo)
        {
            if (string.IsNullOrWhiteSpace(conteudo)) return false;
            var primeiro = conteudo.TrimStart();
            return primeiro.StartsWith("[") || primeiro.StartsWith("{");
        }

        private async void StartUpdateProcess()
        {
            try
            {
                // Network failures and timeouts are not caught in GetUpdateInfo; they reach the
                // catch below.
                UpdateInfo updateInfo = await GetUpdateInfo();
                // A null result covers a failed status, a non-JSON body or a malformed manifest.
                if (updateInfo == null || updateInfo.files == null)
                {
                    Text_Behind_ProgressBar.Text = "Servidor em manutenção. Tente novamente mais tarde.";
                    btnStartMain.IsEnabled = false;
                    return;
                }
                long totalSize = 0, downloaded = 0;
                foreach (var file in updateInfo.files)
                {
                    // The launcher executable is left out of the total because it is never added
                    // to downloaded either; an outdated one ends in a restart through the updater
                    // instead.
                    if (!file.name.Equals("VellaLix.exe", StringComparison.OrdinalIgnoreCase))
                        totalSize += file.size;
                }

                Text_Behind_ProgressBar.Text = "Atualizando.. Por favor, aguarde!";
                bool updated = false;
                foreach (var file in updateInfo.files)
                {
                    if (file.name.Equals("VellaLix.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        // If the running launcher already matches its checksum, the loop moves on.
                        // Otherwise the updater is started and the app shuts down, so manifest
                        // entries after this one are not processed in this run.
                        if (await VerifyChecksumAsync(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file.name), file.checksum))
                            continue;

                        // An existing updater is reused as it is; it is downloaded only when
                        // absent.
                        if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VellaLix_Updater.exe")))
                        {
                            await DownloadFileWithProgress(BaseUrl + "VellaLix_Updater.exe", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VellaLix_Updater.exe"));
                            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VellaLix_Updater.exe"));
                            Application.Current.Shutdown();
                            return;
                        }
                        else
                        {
                            Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VellaLix_Updater.exe"));
                            Application.Current.Shutdown();
                            return;
                        }
                    }
                    // Entries whose path resolves outside the app folder are skipped but still
                    // counted, so the bar can reach 100.
                    string? localPath = ResolverCaminhoLocal(file.name);
                    if (localPath == null)
                    {
                        downloaded += file.size;
                        continue;
                    }
                    // Creates parent folders for nested names such as "data/maps/a.bin"; it does
                    // nothing when they already exist.
                    Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                    // The || short-circuits, so the hash is computed only for files that exist.
                    bool needsDownload = !File.Exists(localPath)
                        || !await VerifyChecksumAsync(localPath, file.checksum);
                    if (needsDownload)
                    {
                        await DownloadFileWithProgress(BaseUrl + file.name, localPath);
                        updated = true;
                    }
                    downloaded += file.size;
                    // Percent of manifest bytes handled so far. For example, 30 of 120 bytes gives
                    // 30*100/120 = 25; the 100L keeps the product in long arithmetic.
                    UpdateProgressBar.Value = totalSize > 0 ? (int)(downloaded * 100L / totalSize) : 100;
                }
                Text_Behind_ProgressBar.Text = updated ? "Atualização completa!" : "Nenhuma atualização necessária.";
                // Reached only when every entry was processed without an exception.
                btnStartMain.IsEnabled = true;
            }
            catch (Exception)
            {
                // Any exception, including a failed download, leaves launching disabled.
                Text_Behind_ProgressBar.Text = "Houve um erro. Contate o suporte.";
                btnStartMain.IsEnabled = false;
            }
        }

        /// <summary>
        /// Combines the manifest name with the app folder and normalizes it. The result is returned
        /// only if it still starts with the folder path, so a name such as "../x.dll" returns null.
        /// The trailing separator is added first so that a sibling folder whose name merely begins
        /// with the same text does not match.
        /// </summary>
        private static string? ResolverCaminhoLocal(string nome)
        {
            string baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, nome));
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Streams one file to disk while updating the per-file bar. A non-success status throws,
        /// which aborts the whole update pass through StartUpdateProcess's catch.
        /// </summary>
        private async Task DownloadFileWithProgress(string url, string localPath)
        {
            using var client = new HttpClient();
            // ResponseHeadersRead returns once the headers arrive, so the body is read in chunks
            // instead of being buffered whole.
            using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            using var stream = await response.Content.ReadAsStreamAsync();
            // FileMode.Create truncates an existing file, so a stale copy is overwritten in place.
            using var fs = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);
            // The read buffer is 512 * 512 = 262,144 bytes.
            byte[] buffer = new byte[512 * 512];
            long totalRead = 0, totalBytes = response.Content.Headers.ContentLength ?? 1;
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await fs.WriteAsync(buffer, 0, read);
                totalRead += read;
                // Awaits resume on the UI context, so the bar can be set directly; for example,
                // 262,144 of 1,000,000 bytes shows 26.
                CurrentFileProgressBar.Value = (int)(totalRead * 100 / totalBytes);
            }
        }

        /// <summary>
        /// Fetches and parses the manifest with a 15-second timeout. It returns null on a bad
        /// status, non-JSON text or a JsonException, while other exceptions propagate to the
        /// caller.
        /// </summary>
        private async Task<UpdateInfo?> GetUpdateInfo()
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            var response = await client.GetAsync(UpdateUrl);
            if (!response.IsSuccessStatusCode) return null;

            var json = await response.Content.ReadAsStringAsync();
            if (!PareceJson(json)) return null;

            try
            {
                return JsonConvert.DeserializeObject<UpdateInfo>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Hashes the file on the thread pool so the UI stays responsive, and a missing file yields
        /// false. The digest is formatted as uppercase hex without dashes and compared with the
        /// expected value uppercased, so the manifest may use either letter case.
        /// </summary>
        private Task<bool> VerifyChecksumAsync(string filePath, string expectedChecksum)
        {
            return Task.Run(() =>
            {
                if (!File.Exists(filePath)) return false;
                using var sha256 = SHA256.Create();
                using var stream = File.OpenRead(filePath);
                var hash = sha256.ComputeHash(stream);
                var actualChecksum = BitConverter.ToString(hash).Replace("-", "").ToUpperInvariant();
                return actualChecksum == expectedChecksum.ToUpperInvariant();
            });
        }

        private async void BtnStartMain_Click(object sender, RoutedEventArgs e)
        {
            // Disabled to block a second launch while one is pending; the finally block re-enables
            // it.
            btnStartMain.IsEnabled = false;

            var tokenBytes = new byte[16];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(tokenBytes);
            // Sixteen random bytes become 32 hex characters, which fit the 33-character Token
            // field together with its terminator.
            string token = BitConverter.ToString(tokenBytes).Replace("-", "");

            // A handle of -1 asks Windows for a pagefile-backed mapping rather than a disk file.
            // The block is 256 bytes, and other processes find it by its name.
            var hMap = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, PAGE_READWRITE, 0, 256, "VellaLixHandshake");
            var pMem = MapViewOfFile(hMap, FILE_MAP_WRITE, 0, 0, 256);

            // A failed mapping leaves no view to write to, so the launch is abandoned.
            if (pMem == IntPtr.Zero)
            {
                Text_Behind_ProgressBar.Text = "Erro #1004.";
                btnStartMain.IsEnabled = true;
                CloseHandle(hMap);
                return;
            }

            var handshake = new HandshakeData
            {
                LauncherPid = (uint)Process.GetCurrentProcess().Id,
                Token = token
            };
            // Copies the struct into the mapped block: the 4-byte PID followed by the token as 33
            // UTF-16 characters, 70 bytes in all, within the 256 reserved. fDeleteOld is false
            // because the block holds no earlier structure.
            Marshal.StructureToPtr(handshake, pMem, false);

            // Named manual-reset event: another process that opens the same name and sets it ends
            // the wait below.
            using var readyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "VellaLixReady");

            try
            {
                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "main.exe"));

                // The wait runs on the thread pool, so the window keeps responding for up to 15
                // seconds.
                bool ready = await Task.Run(() => readyEvent.WaitOne(TimeSpan.FromSeconds(15)));

                if (ready)
                {
                    Application.Current.Shutdown();
                }
                else
                {
                    // When the event was not set in time, a running process named "main" still
                    // counts as a successful start.
                    if (Process.GetProcessesByName("main").Length > 0)
                    {
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        MessageBox.Show("main.exe não inicializou corretamente.");
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in the try, including a failed Process.Start, shows this message.
                Text_Behind_ProgressBar.Text = "Arquivo Main.exe não encontrado.";
            }
            finally
            {
                // Runs on every path. Once the last handle is closed, Windows discards the named
                // mapping, so a reader must have opened it before this point.
                UnmapViewOfFile(pMem);
                CloseHandle(hMap);
                btnStartMain.IsEnabled = true;
            }
        }

        /// <summary>
        /// Win32 page-protection and view-access values passed to CreateFileMapping and
        /// MapViewOfFile.
        /// </summary>
        private const uint PAGE_READWRITE = 0x04;
        private const uint FILE_MAP_WRITE = 0x0002;

        /// <summary>
        /// Fields are laid out in order and strings as UTF-16, and the block's readers depend on
        /// this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct HandshakeData
        {
            public uint LauncherPid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string Token;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttr, uint flProtect,
            uint dwMaxHigh, uint dwMaxLow, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr hMap, uint dwAccess,
            uint dwHigh, uint dwLow, uint dwBytes);

        [DllImport("kernel32.dll")]
        private static extern bool UnmapViewOfFile(IntPtr lpBase);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Probes the game server forever on a BackgroundWorker thread. Each round tries a TCP
        /// connect with a 1-second limit and shows the elapsed time as the ping on success, or the
        /// offline state otherwise, then sleeps 2 seconds.
        /// </summary>
        private void PingIpPort()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                int port = 44405;
                int timeout = 1000;

                while (true)
                {
                    try
                    {
                        Stopwatch sw = new Stopwatch();
                        using (TcpClient client = new TcpClient())
                        {
                            sw.Start();
                            var result = client.BeginConnect(ip, port, null, null);
                            // WaitOne returns false after 1000 ms without a connection, and the
                            // stopwatch then measures only the timeout.
                            bool connected = result.AsyncWaitHandle.WaitOne(timeout);
                            sw.Stop();

                            try
                            {
                                // EndConnect rethrows a refused or failed connect, which is then
                                // treated as offline.
                                if (connected) client.EndConnect(result);
                            }
                            catch
                            {
                                connected = false;
                            }

                            result.AsyncWaitHandle.Close();

                            if (connected && client.Connected)
                            {
                                // UI elements belong to the dispatcher thread, so updates are
                                // marshalled with Invoke.
                                this.Dispatcher.Invoke(() =>
                                {
                                    server_ping.Text = sw.ElapsedMilliseconds.ToString() + " ms";
                                    server_status_online.Visibility = Visibility.Visible;
                                    server_status_offline.Visibility = Visibility.Collapsed;
                                });
                            }
                            else
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    server_ping.Text = "—";
                                    server_status_online.Visibility = Visibility.Collapsed;
                                    server_status_offline.Visibility = Visibility.Visible;
                                });
                            }
                        }
                    }
                    catch
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            server_ping.Text = "—";
                            server_status_online.Visibility = Visibility.Collapsed;
                            server_status_offline.Visibility = Visibility.Visible;
                        });
                    }

                    System.Threading.Thread.Sleep(2000);
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Fire-and-forget loader: any exception, such as a timeout, is swallowed and the current
        /// list is kept.
        /// </summary>
        private async void CarregarNoticias()
        {
            try
            {
                var noticias = await BuscarNoticias(newsUrl);
                if (noticias != null)
                    NoticiasList.ItemsSource = noticias;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns an empty list rather than null on a bad status, a non-JSON body, a JsonException
        /// or a JSON null. A network failure or timeout throws to the caller.
        /// </summary>
        private async Task<List<Noticia>> BuscarNoticias(string newsUrl)
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            // The Accept-Language header is fixed to pt-BR, while the chosen language travels in
            // the URL path.
            client.DefaultRequestHeaders.AcceptLanguage.Clear();
            client.DefaultRequestHeaders.AcceptLanguage.Add(
                new System.Net.Http.Headers.StringWithQualityHeaderValue("pt-BR"));
            var response = await client.GetAsync(newsUrl);
            if (!response.IsSuccessStatusCode) return new List<Noticia>();

            var json = await response.Content.ReadAsStringAsync();
            if (!PareceJson(json)) return new List<Noticia>();

            try
            {
                return JsonConvert.DeserializeObject<List<Noticia>>(json) ?? new List<Noticia>();
            }
            catch (JsonException)
            {
                return new List<Noticia>();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void BtnConfig_Click(object sender, RoutedEventArgs e)
        {
            // Keeps at most one visible settings window; a second click brings the existing one
            // forward.
            if (configWindow == null || !configWindow.IsVisible)
            {
                configWindow = new Config();
                configWindow.Owner = this;
                // Clearing the field on close lets the next click create a fresh window.
                configWindow.Closed += (s, args) => configWindow = null;
                configWindow.Show();
            }
            else
            {
                configWindow.Activate();
            }
        }

        private void AbrirSite_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://game-server.example/",
                UseShellExecute = true
            });
        }

        private void NoticiasList_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a selected news item with a non-empty url_to is opened, through the shell's
            // default handler.
            if (NoticiasList.SelectedItem is Noticia noticia && !string.IsNullOrEmpty(noticia.url_to))
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = noticia.url_to,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erro ao abrir o link: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds the shared news URL from the currently saved language and reloads the list.
        /// </summary>
        public void AtualizarNoticia()
        {
            string language = Config.CarregarLanguage();
            newsUrl = $"https://game-server.example/launcher/getNews/{language}";
            CarregarNoticias();
        }

        /// <summary>
        /// Shows a hand cursor only over the news and events tab headers. OverrideCursor applies to
        /// the whole application, so every other path, and MouseLeave as well, clears it.
        /// </summary>
        private void TabControlPrincipal_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var point = e.GetPosition(TabControlPrincipal);
            var hit = VisualTreeHelper.HitTest(TabControlPrincipal, point);
            if (hit == null) { System.Windows.Input.Mouse.OverrideCursor = null; return; }

            // Walks up the visual tree from the element hit until it finds a TabItem or passes the
            // root.
            DependencyObject source = hit.VisualHit;
            while (source != null)
            {
                if (source is TabItem tab)
                {
                    if (tab == TabNews || tab == TabEventos)
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
                    else
                        System.Windows.Input.Mouse.OverrideCursor = null;
                    return;
                }
                source = VisualTreeHelper.GetParent(source);
            }
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void TabControlPrincipal_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragEnabled lets other code turn off window dragging from this grid.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed && DragEnabled)
                DragMove();
        }
        public bool DragEnabled { get; set; } = true;

        // ── Partículas ────────────────────────────────────────────────────────

        private void IniciarParticulas()
        {
            // About 2.9 new particles per second; each one removes itself when its rise animation
            // ends.
            _particleTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
            _particleTimer.Tick += (s, e) => CriarParticula();
            _particleTimer.Start();
        }

        private void CriarParticula()
        {
            double largura = ParticlesCanvas.ActualWidth;
            double altura = ParticlesCanvas.ActualHeight;
            // Skips ticks before layout, while the canvas still has no size.
            if (largura <= 0 || altura <= 0) return;

            // Spawnea nos 35% inferiores do canvas
            double x = _rng.NextDouble() * largura;
            // For example, a height of 400 gives a y between 260 and 400.
            double y = altura - _rng.NextDouble() * (altura * 0.35);

            // Next's upper bound is exclusive, so diameters are 2 or 3 and the colour has red
            // 220–254, green 100–159, blue 20 and alpha 200.
            var ellipse = new System.Windows.Shapes.Ellipse
            {
                Width = _rng.Next(2, 4),
                Height = _rng.Next(2, 4),
                Fill = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(200,
                                (byte)_rng.Next(220, 255), (byte)_rng.Next(100, 160), 20)),
                Opacity = 0
            };

            System.Windows.Controls.Canvas.SetLeft(ellipse, x);
            System.Windows.Controls.Canvas.SetTop(ellipse, y);
            ParticlesCanvas.Children.Add(ellipse);

            // Sideways drift of up to ±20, a rise of 60–129 and a lifetime of 2500–4999 ms.
            double driftX = (_rng.NextDouble() - 0.5) * 40;
            double subida = _rng.Next(60, 130);
            double duracao = _rng.Next(2500, 5000);

            var animY = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = y,
                To = y - subida,
                Duration = System.TimeSpan.FromMilliseconds(duracao),
                EasingFunction = new System.Windows.Media.Animation.SineEase
                {
                    EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut
                }
            };

            var animX = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = x,
                To = x + driftX,
                Duration = System.TimeSpan.FromMilliseconds(duracao)
            };

            var fadeIn = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = 0,
                To = 0.9,
                Duration = System.TimeSpan.FromMilliseconds(duracao * 0.15)
            };

            // Starts at 40% of the lifetime and lasts 60%, so it ends together with the rise. For
            // 4000 ms: fade in over 0–600, full until 1600, fade out over 1600–4000.
            var fadeOut = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = 0.9,
                To = 0,
                BeginTime = System.TimeSpan.FromMilliseconds(duracao * 0.4),
                Duration = System.TimeSpan.FromMilliseconds(duracao * 0.6)
            };

            // Remove do canvas quando terminar
            animY.Completed += (s, e) => ParticlesCanvas.Children.Remove(ellipse);

            // Compose layers this storyboard on top of the running fade-in instead of replacing
            // it, so the fade-in still drives opacity during the fade-out's 40% delay.
            var storyboard = new System.Windows.Media.Animation.Storyboard();
            Storyboard.SetTarget(fadeOut, ellipse);
            Storyboard.SetTargetProperty(fadeOut,
                new System.Windows.PropertyPath(System.Windows.UIElement.OpacityProperty));
            storyboard.Children.Add(fadeOut);

            ellipse.BeginAnimation(System.Windows.Controls.Canvas.TopProperty, animY);
            ellipse.BeginAnimation(System.Windows.Controls.Canvas.LeftProperty, animX);
            ellipse.BeginAnimation(System.Windows.UIElement.OpacityProperty, fadeIn);
            storyboard.Begin(ellipse, HandoffBehavior.Compose); // o fade-out segue o fade-in
        }
    }
}
