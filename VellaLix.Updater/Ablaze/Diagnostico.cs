using System;
using System.IO;

namespace Ablaze;

/// <summary>Log de diagnóstico num arquivo ao lado do exe.</summary>
public static class Diagnostico
{
    private static readonly string Arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Diagnostico.log");

    /// <summary>Acrescenta uma linha com data e hora; uma falha ao gravar nunca sobe.</summary>
    public static void Linha(string texto)
    {
        try { File.AppendAllText(Arquivo, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {texto}{Environment.NewLine}"); }
        catch { }
    }
}
