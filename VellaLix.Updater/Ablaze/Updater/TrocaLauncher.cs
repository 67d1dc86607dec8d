using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ablaze.Updater;

/// <summary>
/// Baixa o launcher novo para um temporário ao lado dele, espera o launcher em execução fechar e
/// troca o arquivo. Sem tipos WPF. Em qualquer falha o launcher antigo fica como estava, o
/// temporário some e a exceção sobe.
/// </summary>
public static class TrocaLauncher
{
    public static async Task BaixarETrocarAsync(string url, string launcher, IProgress<int> progresso)
    {
        string temporario = launcher + ".tmp";
        try
        {
            using (var client = new HttpClient())
            using (var resposta = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                resposta.EnsureSuccessStatusCode();
                using var origem = await resposta.Content.ReadAsStreamAsync();
                using var destino = new FileStream(temporario, FileMode.Create, FileAccess.Write, FileShare.None);
                long total = resposta.Content.Headers.ContentLength ?? 0, lidos = 0;
                byte[] buffer = new byte[81920];
                int lido;
                while ((lido = await origem.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await destino.WriteAsync(buffer, 0, lido);
                    lidos += lido;
                    if (total > 0) progresso.Report((int)(lidos * 100 / total));
                }
            }

            // O launcher fecha logo depois de abrir o updater; até lá o exe fica preso.
            foreach (var processo in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(launcher)))
                using (processo) await Task.Run(() => processo.WaitForExit());

            File.Copy(temporario, launcher, true);
        }
        finally
        {
            File.Delete(temporario);
        }
    }
}
