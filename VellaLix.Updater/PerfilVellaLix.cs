/*
 * Defines the server-specific profile for the generic launcher and is the single place for values
 * particular to this server. The public URL constants sit beside a factory that fills a
 * PerfilServidor with the update base URL, the allowed root domain, executable names, the ping
 * target, the news and events endpoints, and the defaults for settings. The static field caches
 * one instance, built when the type initializes.
 */
using Ablaze;

namespace VellaLix;

/// <summary>O PERFIL do servidor para o launcher genérico. Tudo que é específico do servidor está
/// aqui.</summary>
public static class PerfilVellaLix
{
    public const string UrlSite     = "https://game-server.example/";
    public const string UrlRegistro = "https://game-server.example/";
    public const string UrlRanking  = "https://game-server.example/ranking";
    public const string UrlDiscord  = "https://discord.gg/INVITE_CODE";

    /// <summary>
    /// Each call builds a new object. The first entry of TabelaResolucao is null, so
    /// ResolucaoPadrao 1 selects "800x600" with zero-based indexing.
    /// </summary>
    internal static PerfilServidor Novo() => new()
    {
        Nome           = "Servidor Exemplo",
        BaseUpdate     = "https://game-server.example/filesV2/",
        DominiosRaizEmbutida = new[] { "game-server.example" },

        ExeLauncher    = "VellaLix.exe",
        ExeUpdater     = "CalriRo.exe",
        ExeJogo        = "Main.exe",
        JogoExige64Bits = true,

        EventoJogoPronto = "VellaLixReady",

        HostPing = "game-server.example",
        PortaPing = 44405,

        UrlNoticias = "https://game-server.example/launcher/getNews/{idioma}",
        UrlEventos  = "https://game-server.example/launcher/getEvents",

        TabelaResolucao = new[] { null, "800x600", "1024x768", "1280x768", "1360x768",
                                  "1440x900", "1600x900", "1600x1280", "1680x1050", "1920x1080" },
        ResolucaoPadrao = 1,                        // "800x600"
        Idiomas         = new[] { "Eng", "Por", "Spn" },
        IdiomaPadrao    = "Por",
        VolumePadrao    = 5,
        VolumeMax       = 9,
        TamanhoMaxConta = 10,
        SomPadrao       = true,
        MusicaPadrao    = false,
    };

    /// <summary>Singleton — evita montar o perfil toda vez que for lido.</summary>
    public static readonly PerfilServidor Perfil = Novo();
}
