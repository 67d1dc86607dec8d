using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Ablaze.Updater;
using Xunit;

namespace VellaLix.Tests;

// Job 10: o updater baixa o launcher do servidor e troca o exe antigo pelo novo.
public class TrocaLauncherTests : IDisposable
{
    private readonly string _pasta = Directory.CreateTempSubdirectory("vellalix").FullName;
    private readonly HttpListener _servidor = new();
    private readonly string _base;

    public TrocaLauncherTests()
    {
        var livre = new TcpListener(IPAddress.Loopback, 0);
        livre.Start();
        _base = $"http://127.0.0.1:{((IPEndPoint)livre.LocalEndpoint).Port}/";
        livre.Stop();
        _servidor.Prefixes.Add(_base);
        _servidor.Start();
    }

    public void Dispose()
    {
        _servidor.Close();
        Directory.Delete(_pasta, true);
    }

    // Atende um pedido: o corpo dado, ou 404 quando não há corpo.
    private async Task Servir(byte[]? corpo)
    {
        var contexto = await _servidor.GetContextAsync();
        if (corpo == null)
            contexto.Response.StatusCode = 404;
        else
        {
            contexto.Response.ContentLength64 = corpo.Length;
            await contexto.Response.OutputStream.WriteAsync(corpo);
        }
        contexto.Response.Close();
    }

    private sealed class Registro : IProgress<int>
    {
        public readonly List<int> Valores = new();
        public void Report(int valor) => Valores.Add(valor);
    }

    [Fact]
    public async Task TrocaOLauncherPeloBaixado()
    {
        string launcher = Path.Combine(_pasta, "VellaLix.exe");
        File.WriteAllText(launcher, "velho");
        var novo = new byte[300_000];
        new Random(7).NextBytes(novo);
        var progresso = new Registro();

        var servido = Servir(novo);
        await TrocaLauncher.BaixarETrocarAsync(_base + "filesV2/VellaLix.exe", launcher, progresso);
        await servido;

        Assert.Equal(novo, File.ReadAllBytes(launcher));
        Assert.Equal(100, progresso.Valores[^1]);
        Assert.True(progresso.Valores.Count > 1);
        Assert.Equal(new[] { launcher }, Directory.GetFiles(_pasta));
    }

    [Fact]
    public async Task Com404OLauncherAntigoFica()
    {
        string launcher = Path.Combine(_pasta, "VellaLix.exe");
        File.WriteAllText(launcher, "velho");

        var servido = Servir(null);
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            TrocaLauncher.BaixarETrocarAsync(_base + "filesV2/VellaLix.exe", launcher, new Registro()));
        await servido;

        Assert.Equal("velho", File.ReadAllText(launcher));
        Assert.Equal(new[] { launcher }, Directory.GetFiles(_pasta));
    }
}
