using System.Collections.Generic;

namespace VellaLix
{

    // Classe para tratamentro de dados
    public class EventoBruto
    {
        public int Id { get; set; }
        public string? Nome { get; set; }
        /// <summary>
        /// This holds a JSON document as text, which is parsed again into EventoInterno.
        /// </summary>
        public string? Schedule { get; set; }
        public int Criador { get; set; }
        public string? Date { get; set; }
        /// <summary>
        /// Only the value 1 makes an event visible; any other value hides it.
        /// </summary>
        public int Ativo { get; set; }
    }

    public class EventoInterno
    {
        public string? Name { get; set; }
        /// <summary>
        /// The key is a weekday (0 is Sunday), and each string is a time written as "HH:mm".
        /// </summary>
        public Dictionary<int, List<string>>? Schedule { get; set; }
    }

    public class EventoSimplificado
        {
            public string? Nome { get; set; }
            /// <summary>
            /// This is copied by reference from EventoInterno; a missing schedule becomes an empty
            /// one, so the event gets no next time.
            /// </summary>
            public Dictionary<int, List<string>>? Schedule { get; set; }
        }
}
