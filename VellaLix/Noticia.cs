/*
 * Holds one news item as deserialized from the news JSON.
 */
namespace VellaLix
{
    public class Noticia
    {
        public string titulo { get; set; }
        public string criado_em { get; set; }
        public string url_to { get; set; }
    }
}
