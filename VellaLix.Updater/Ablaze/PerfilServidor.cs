namespace Ablaze;

/// <summary>O que é específico de um servidor; o PERFIL de cada um monta o seu.</summary>
public class PerfilServidor
{
    public string Nome { get; set; }
    public string BaseUpdate { get; set; }
    public string[] DominiosRaizEmbutida { get; set; }

    public string ExeLauncher { get; set; }
    public string ExeUpdater { get; set; }
    public string ExeJogo { get; set; }
    public bool JogoExige64Bits { get; set; }

    public string EventoJogoPronto { get; set; }

    public string HostPing { get; set; }
    public int PortaPing { get; set; }

    public string UrlNoticias { get; set; }
    public string UrlEventos { get; set; }

    public string?[] TabelaResolucao { get; set; }
    public int ResolucaoPadrao { get; set; }
    public string[] Idiomas { get; set; }
    public string IdiomaPadrao { get; set; }
    public int VolumePadrao { get; set; }
    public int VolumeMax { get; set; }
    public int TamanhoMaxConta { get; set; }
    public bool SomPadrao { get; set; }
    public bool MusicaPadrao { get; set; }
}
