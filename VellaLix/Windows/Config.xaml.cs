/*
 * Edits settings kept under a per-user registry key and mirrors the account name into a
 * Settings.ini file. The constructor loads the registry values into the controls and turns off
 * dragging of the main window until this window closes. Saving writes every control back to the
 * registry, updates the User entry already present in the INI, asks the main window to refresh its
 * news, then closes. Resolution is stored as an index that GetResolutionValue and
 * GetValueResolution translate to and from the combo box text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.IO;

namespace VellaLix.Windows
{
    /// <summary>
    /// Interação lógica para Config.xaml
    /// </summary>
    public partial class Config : MahApps.Metro.Controls.MetroWindow
    {
        #region Construtores
        /// <summary>
        /// The file sits beside the launcher, whatever the working directory.
        /// </summary>
        string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.ini");
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; the load, save and static language reads all use it.
        /// </summary>
        private const string regPath = @"Software\Webzen\Mu\Config";

        public Config()
        {
            // Must run first, because CarregarConfig writes into the controls that the XAML
            // creates.
            this.InitializeComponent();
            CarregarConfig();
            // Attached after loading, so CarregarConfig sets the initial label itself; afterwards
            // the label follows the slider as a whole number.
            volume.ValueChanged += (s, e) =>
            {
                volumeLabel.Text = ((int)volume.Value).ToString();
            };

            // Desabilita drag
            SetMainWindowDrag(false);

            // Paired with the disable above, so drag comes back however the window closes, Cancel
            // included.
            this.Closed += (s, e) =>
            {
                // Restaura drag
                SetMainWindowDrag(true);
            };
        }
        #endregion
        #region Métodos privados

        private void SetMainWindowDrag(bool enabled)
        {
            // Does nothing when the application's main window is not a MainWindow.
            if (Application.Current.MainWindow is MainWindow main)
            {
                main.DragEnabled = enabled;
            }
        }

        /// <summary>
        /// Leaves the controls at their XAML defaults when the key does not exist; missing values
        /// read as empty text, resolution index 0 (640x480), switches off and volume 0.
        /// </summary>
        private void CarregarConfig()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regPath))
            {
                if (key != null)
                {
                    txtAccount.Text = key.GetValue("Account", "").ToString();
                    var resolutionValue = Convert.ToInt32(key.GetValue("Resolution", 0));
                    var resolutionValueString = GetValueResolution(resolutionValue);
                    // Selection is matched by item text, so an unrecognised value leaves the combo
                    // box as it was.
                    SetComboBoxSelected(cmbResolution, resolutionValueString);
                    var lang = key.GetValue("LangSelection", "").ToString();
                    SetComboBoxSelected(cmbLanguage, lang);
                    windowsmode.IsOn = Convert.ToInt32(key.GetValue("WindowMode", 0)) == 1;
                    som.IsOn = Convert.ToInt32(key.GetValue("SoundOnOFF", 0)) == 1;
                    musica.IsOn = Convert.ToInt32(key.GetValue("MusicOnOFF", 0)) == 1;
                    volume.Value = Convert.ToInt32(key.GetValue("VolumeLevel", 0));
                    volumeLabel.Text = ((int)volume.Value).ToString();
                }
            }
        }

        /// <summary>
        /// Static so the language can be read without opening this window; falls back to "Por" when
        /// the key or the value is missing or empty.
        /// </summary>
        public static string CarregarLanguage()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regPath))
            {
                if (key != null)
                {
                    var lang = key.GetValue("LangSelection", "").ToString();

                    if (!string.IsNullOrEmpty(lang))
                    {   
                        return lang;
                    }
                }
            }

            return "Por";
        }

        private void BtnSalvar_Click(object sender, RoutedEventArgs e)
        {
            // CreateSubKey opens the key, creating it if it does not exist yet.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath))
            {
                if (key != null)
                {
                    key.SetValue("Account", txtAccount.Text);
                    // e.g. "1366x768" is stored as 4; no selection yields "" and therefore the
                    // default 1.
                    key.SetValue("Resolution", GetResolutionValue(GetComboBoxSelected(cmbResolution)));
                    key.SetValue("LangSelection", GetComboBoxSelected(cmbLanguage));
                    // Switches are stored as 1 or 0, which CarregarConfig compares against 1.
                    key.SetValue("WindowMode", Convert.ToInt32(windowsmode.IsOn));
                    key.SetValue("SoundOnOFF",Convert.ToInt32(som.IsOn));
                    key.SetValue("MusicOnOFF", Convert.ToInt32(musica.IsOn));
                    // Convert.ToInt32 rounds a fractional slider value to the nearest integer,
                    // with halves going to the even neighbour.
                    key.SetValue("VolumeLevel", Convert.ToInt32(volume.Value));
                }
            }

            // Only the account name goes to the INI, under the key User.
            var novasConfigs = new Dictionary<string, object>
            {
                { "User", txtAccount.Text },
            };

            SalvarSettingsIni(novasConfigs);

            // Atualiza noticias tbm.
            if (Application.Current.MainWindow is MainWindow main)
            {
                main.AtualizarNoticia();
            }

            // Fecha janela
            this.Close();
        }

        /// <summary>
        /// Keeps every existing line, indexes each key=value line that sits inside a section under
        /// both "Section.Key" and the bare key, then rewrites only the value part of matched lines;
        /// keys not already in the file are not added.
        /// </summary>
        private void SalvarSettingsIni(Dictionary<string, object> novasConfigs)
        {
            List<string> linhas = new List<string>();
            string secaoAtual = null;

            // Guardar por chave composta [Secao].Chave e pela chave simples -> linha
            Dictionary<string, int> chavesNoIni = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            if (File.Exists(configFile))
            {
                var arquivoLinhas = File.ReadAllLines(configFile);

                foreach (string linha in arquivoLinhas)
                {
                    string linhaTrim = linha.Trim();

                    if (linhaTrim.StartsWith("[") && linhaTrim.EndsWith("]"))
                    {
                        // Lines before the first section header leave secaoAtual null and are
                        // never indexed.
                        secaoAtual = linhaTrim.Substring(1, linhaTrim.Length - 2);
                    }

                    // Captura chave-valor
                    int igualIdx = linhaTrim.IndexOf('=');
                    // igualIdx > 0 skips lines with no '=' and lines that begin with '='.
                    if (igualIdx > 0 && secaoAtual != null)
                    {
                        string chave = linhaTrim.Substring(0, igualIdx).Trim();
                        string chaveComposta = secaoAtual + "." + chave;
                        chavesNoIni[chaveComposta] = linhas.Count; // guarda o índice da linha para editar depois
                        // When a bare key appears in several sections, the later line overwrites
                        // the index, so only that last line is updated.
                        chavesNoIni[chave] = linhas.Count; // a chave simples acha a linha em qualquer seção
                    }

                    // Lines are copied in order whether or not they matched, so comments and
                    // unrelated entries survive the rewrite.
                    linhas.Add(linha);
                }
            }

            // Atualizar as chaves existentes
            foreach (var config in novasConfigs)
            {
                string valorFormatado;
                // Booleans and ints are written bare; anything else is quoted, e.g. account abc
                // becomes "abc".
                if (config.Value is bool bVal)
                    valorFormatado = bVal ? "true" : "false";
                else if (config.Value is int iVal)
                    valorFormatado = iVal.ToString();
                else
                    valorFormatado = $"\"{config.Value}\"";

                if (chavesNoIni.TryGetValue(config.Key, out int linhaIndex))
                {
                    string linhaOriginal = linhas[linhaIndex];
                    int igualIdx = linhaOriginal.IndexOf('=');
                    // Keeps the text up to and including '=', then a space and the new value:
                    // "User=old" becomes User= "abc".
                    linhas[linhaIndex] = linhaOriginal.Substring(0, igualIdx + 1) + " " + valorFormatado;
                }
            }

            File.WriteAllLines(configFile, linhas);
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Unknown text, including "" from an empty selection, falls back to index 1.
        /// </summary>
        private int  GetResolutionValue(string resolution)
        {
            switch (resolution)
            {
                case "640x480":
                    return 0;
                case "800x600":
                    return 1;
                case "1024x768":
                    return 2;
                case "1280x1024":
                    return 3;
                case "1366x768":
                    return 4;
                case "1440x900":
                    return 5;
                case "1600x900":
                    return 6;
                case "1600x1280":
                    return 7;
                case "1680x1050":
                    return 8;
                case "1920x1080":
                    return 9;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Indices outside 0–9 fall back to "640x480", so the two maps are inverses only within
        /// that range.
        /// </summary>
        private string GetValueResolution(int value)
        {
            switch (value)
            {
                case 0:
                    return "640x480";
                case 1:
                    return "800x600";
                case 2:
                    return "1024x768";
                case 3:
                    return "1280x1024";
                case 4:
                    return "1366x768";
                case 5:
                    return "1440x900";
                case 6:
                    return "1600x900";
                case 7:
                    return "1600x1280";
                case 8:
                    return "1680x1050";
                case 9:
                    return "1920x1080";
                default:
                    return "640x480";
            }
        }

        /// <summary>
        /// The comparison uses each item's Content text and is exact and case-sensitive; the first
        /// match wins.
        /// </summary>
        private void SetComboBoxSelected(ComboBox comboBox, string value)
        {
            foreach (ComboBoxItem item in comboBox.Items)
            {
                if (item.Content.ToString() == value)
                {
                    comboBox.SelectedItem = item;
                    break;
                }
            }
        }
        /// <summary>
        /// Returns "" when nothing is selected, which the save path writes as an empty language.
        /// </summary>
        private string GetComboBoxSelected(ComboBox comboBox)
        {
            if (comboBox.SelectedItem is ComboBoxItem selectedItem)
            {
                return selectedItem.Content.ToString();
            }
            return "";
        }
        #endregion
    }
}
