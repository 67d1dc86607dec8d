/*
 * Describes one game server for the launcher as fixed data: string constants for the site pages,
 * plus a PerfilServidor filled in by Novo and kept in the static Perfil field. It only holds
 * addresses, executable names, the ping host and port, and default screen, language and sound
 * settings; nothing here reads files or the network.
 */
using System.Windows;
using Ablaze;

namespace VellaLix
{
    // Perfil do servidor usado pelo launcher.
    public static class PerfilVellaLix
    {
        // Página de entrada do site, registro, ranking e a comunidade no Discord.
        public const string UrlSite     = "https://vellalix.net/";
        public const string UrlRegistro = "https://vellalix.net/";
        public const string UrlRanking  = "https://vellalix.net/ranking";
        public const string UrlDiscord  = "https://discord.gg/exemplo";

        /// <summary>
        /// Built once, when the class is first used; Novo creates a new object on each call, so
        /// code that calls it gets a separate profile that changes to this one do not touch.
        /// </summary>
        public static readonly PerfilServidor Perfil = Novo();

        internal static PerfilServidor Novo()
        {
            // Each default sits inside its own list: IdiomaPadrao is one of Idiomas, VolumePadrao
            // 5 is below VolumeMax 9, and TabelaResolucao keeps null in its first slot ahead of
            // the named sizes.
            var p = new PerfilServidor
            {
                Nome             = "VellaLix",
                BaseUpdate       = "https://vellalix.net/filesV2/",
                DominiosRaizEmbutida = new[] { "vellalix.net" },

                // Executáveis.
                ExeLauncher      = "VellaLix.exe",
                ExeUpdater       = "VellaLix_Updater.exe",
                ExeJogo          = "Main.exe",
                JogoExige64Bits  = true,
                

                 EventoJogoPronto = "VellaLixReady",

                // Ping.
                HostPing = "vellalix.net",
                PortaPing = 44405,

                // Notícias e eventos.
                UrlNoticias = "https://vellalix.net/launcher/getNews/{idioma}",
                UrlEventos  = "https://vellalix.net/launcher/getEvents",

                // Resoluções de tela do jogo.
                TabelaResolucao = new[] { null, "800x600", "1024x768", "1280x768", "1360x768", "1440x900", "1600x900", "1600x1280", "1680x1050", "1920x1080" },
                ResolucaoPadrao = 1,

                // Idiomas suportados.
                Idiomas = new[] { "Eng", "Por", "Spn" },
                IdiomaPadrao = "Por",

              // Configurações de volume, trilha sonora e outras.
                VolumePadrao = 5,
                VolumeMax    = 9,
                TamanhoMaxConta = 10,
                SomPadrao   = true,
                MusicaPadrao = false,

                };

                return p;
        }
	}
}
