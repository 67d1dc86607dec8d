using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using VellaLix;

namespace Ablaze.Updater;

/// <summary>O início do updater: um por servidor, a janela e a atualização do launcher.</summary>
public static class InicioUpdater
{
    // Fica guardado para o mutex viver tanto quanto o processo.
    private static Mutex? _mutex;
    private static bool _unico;

    public static void NoConstrutor(string nome)
    {
        Diagnostico.Linha($"InicioUpdater: início ({nome}).");
        _mutex = new Mutex(true, "Ablaze.Updater." + nome, out _unico);
    }

    /// <summary>False, sem montar a janela, quando outro updater deste servidor já roda.</summary>
    public static bool NoStartup(Func<VisualUpdater> criar)
    {
        if (!_unico)
        {
            Diagnostico.Linha("InicioUpdater: outro updater deste servidor já está aberto.");
            return false;
        }
        var visual = criar();
        visual.Show();
        Atualizar(visual);
        return true;
    }

    private static async void Atualizar(VisualUpdater visual)
    {
        var perfil = PerfilVellaLix.Perfil;
        string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, perfil.ExeLauncher);
        try
        {
            visual.Status = "Atualizando o launcher.. Por favor, aguarde!";
            await TrocaLauncher.BaixarETrocarAsync(perfil.BaseUpdate + perfil.ExeLauncher, launcher,
                new Progress<int>(p => visual.Progresso = p));
            Diagnostico.Linha("InicioUpdater: launcher atualizado.");
            Process.Start(launcher);
            Application.Current.Shutdown();
        }
        catch (Exception e)
        {
            // A janela fica aberta: os botões do rodapé seguem à mão.
            Diagnostico.Linha($"InicioUpdater: falha na atualização ({e.GetType().Name}: {e.Message}).");
            visual.Status = "Falha na atualização. Contate o suporte.";
        }
    }
}
