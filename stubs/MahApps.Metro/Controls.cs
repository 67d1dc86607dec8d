// Stand-in para o MahApps.Metro (o registro de pacotes não o serve): só o que o launcher usa,
// MetroWindow e ToggleSwitch, com os membros que o XAML e o código chamam.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>Janela com a barra de título e os botões do sistema ligáveis.</summary>
    public class MetroWindow : Window
    {
        private const int GWL_STYLE = -16, WS_SYSMENU = 0x80000, WS_MINIMIZEBOX = 0x20000, WS_MAXIMIZEBOX = 0x10000;

        public MetroWindow()
        {
            SourceInitialized += (s, e) => AplicarBotoes();
        }

        /// <summary>False: janela sem a barra de título do sistema; quem a usa desenha os próprios botões.</summary>
        public bool ShowTitleBar
        {
            get => WindowStyle != WindowStyle.None;
            set => WindowStyle = value ? WindowStyle.SingleBorderWindow : WindowStyle.None;
        }

        public bool ShowCloseButton { get; set; } = true;
        public bool ShowMinButton { get; set; } = true;
        public bool ShowMaxRestoreButton { get; set; } = true;

        // Tira da barra do sistema os botões desligados.
        private void AplicarBotoes()
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            int estilo = GetWindowLong(hwnd, GWL_STYLE);
            if (!ShowCloseButton) estilo &= ~WS_SYSMENU;
            if (!ShowMinButton) estilo &= ~WS_MINIMIZEBOX;
            if (!ShowMaxRestoreButton) estilo &= ~WS_MAXIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, estilo);
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }

    /// <summary>Chave de dois estados que o usuário vira com um clique.</summary>
    public class ToggleSwitch : CheckBox
    {
        public object Header
        {
            get => Content;
            set => Content = value;
        }

        public bool IsOn
        {
            get => IsChecked == true;
            set => IsChecked = value;
        }
    }
}
