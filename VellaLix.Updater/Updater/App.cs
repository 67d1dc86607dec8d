/*
 * Entry point of the WPF updater. The constructor passes the server name to
 * InicioUpdater.NoConstrutor. OnStartup hands the VisualVellaLix.Criar factory to
 * InicioUpdater.NoStartup and stops the process when that returns false. Otherwise it continues
 * normal WPF startup. VisualVellaLix builds the window's look from frozen brushes parsed from hex
 * colours, plus an icon read from an application resource.
 */
using System;
using System.Windows;
using Ablaze;
using Ablaze.Updater;

namespace VellaLix.Updater;

/// <summary>A janela de atualização do servidor: logo + barra + os botões do rodapé (site /
/// registro / ranking / discord).</summary>
public partial class App : System.Windows.Application
{
    public App() => InicioUpdater.NoConstrutor(PerfilVellaLix.Perfil.Nome);

    protected override void OnStartup(StartupEventArgs e)
    {
        // On false, the process exits with code 1 before base.OnStartup runs. Criar is passed as a
        // method group, so NoStartup decides when the visuals are built.
        if (!InicioUpdater.NoStartup(VisualVellaLix.Criar))
        {
            Environment.Exit(1);
            return;
        }
        base.OnStartup(e);
    }
}

internal static class VisualVellaLix
{
    public static VisualUpdater Criar()
    {
        // The eight-digit colours are #AARRGGBB, so the button fill and border are translucent,
        // while the six-digit ones are opaque.
        return new VisualUpdater
        {
            NomeServidor  = PerfilVellaLix.Perfil.Nome,
            Icone         = CarregarIcone(),
            Fundo         = Pincel("#17120D"),
            Borda         = Pincel("#C8701E"),
            Texto         = Pincel("#F3DDB5"),
            TextoSecundario = Pincel("#B07A40"),
            Barra         = Gradiente("#FFE27A", "#FFC23C", "#F49A1E", "#D2700E"),
            FundoBarra    = Pincel("#2A1F14"),
            FundoBotao    = Pincel("#12FF8A20"),
            BordaBotao    = Pincel("#66C8701E"),
        };
    }

    /// <summary>O favicon do próprio exe do updater, via pack URI (ou null, se a leitura
    /// falhar).</summary>
    private static System.Windows.Media.ImageSource? CarregarIcone()
    {
        // Any failure is logged and yields null, so the updater carries on without an icon.
        try { return System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/favicon.ico")); }
        catch (Exception e) { Diagnostico.Linha($"VisualVellaLix: ícone indisponível, segue sem ele ({e.GetType().Name}: {e.Message})."); return null; }
    }

    private static System.Windows.Media.Brush Pincel(string cor)
    {
        var pincel = new System.Windows.Media.SolidColorBrush(Cor(cor));
        // A frozen brush is immutable and can be used from threads other than the one that created
        // it.
        pincel.Freeze();
        return pincel;
    }

    private static System.Windows.Media.Brush Gradiente(params string[] cores)
    {
        var gradiente = new System.Windows.Media.LinearGradientBrush
        {
            StartPoint = new System.Windows.Point(0, 0),
            EndPoint   = new System.Windows.Point(1, 0),
        };
        for (int i = 0; i < cores.Length; i++)
            gradiente.GradientStops.Add(new System.Windows.Media.GradientStop(Cor(cores[i]), (double)i / (cores.Length - 1)));
        gradiente.Freeze();
        return gradiente;
    }

    /// <summary>
    /// ConvertFromString returns object, hence the cast to Color.
    /// </summary>
    private static System.Windows.Media.Color Cor(string hex)
        => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex);
}
