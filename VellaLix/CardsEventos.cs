/*
 * Fetches a list of scheduled events once, then every second recomputes the time left until each
 * event's next occurrence and shows one card per event in a StackPanel, soonest first.
 * IniciarAsync tags each event with a unique key and starts a one-second DispatcherTimer that
 * drives Atualizar. Atualizar builds a signature of key order and urgency. Only when that
 * signature changes does it rebuild every card through CriarCardEvento; otherwise it rewrites the
 * countdown texts found through _cards. Events at most 300 seconds away get a red palette, a glow,
 * a "!" badge and a pulsing background.
 */
using Ablaze;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace VellaLix
{
    // Gerencia a exibição e atualização em tempo real dos eventos agendados.
    public sealed class CardsEventos
    {
        /// <summary>
        /// Compared with &lt;=, so an event exactly 300 seconds away is already urgent and the card
        /// turns red when the countdown shows 05:00.
        /// </summary>
        private const int SegundosUrgente = 300; // <= 5 minutos → urgente

        /// <summary>
        /// Accent-bar color for normal cards; UrgentColor serves as both the urgent accent bar and
        /// the "!" badge, and UrgentGlow colors the shadow around the urgent bar.
        /// </summary>
        private static readonly Color GoldDark   = (Color)ColorConverter.ConvertFromString("#C87030");
        private static readonly Color UrgentColor = (Color)ColorConverter.ConvertFromString("#FF4444");
        private static readonly Color UrgentGlow  = (Color)ColorConverter.ConvertFromString("#FF2222");

        /// <summary>
        /// Cleared and refilled on every rebuild, so anything else placed in this panel is removed
        /// at that point.
        /// </summary>
        private readonly StackPanel _container;
        private readonly string _url;
        private readonly FontFamily _fonte;

        // Chave = nome do evento + índice de duplicata (eventos podem compartilhar nome)
        private List<EventoNaTela> _eventos = new List<EventoNaTela>();
        /// <summary>
        /// Filled in the same loop that fills _container, so its keys are exactly the keys of the
        /// arrangement stored in _arranjo.
        /// </summary>
        private readonly Dictionary<string, Card> _cards = new Dictionary<string, Card>();
        /// <summary>
        /// Starts as null, so the first Atualizar always rebuilds, even with no events (the
        /// signature is then "").
        /// </summary>
        private string _arranjo; // assinatura da ordem: muda só quando o conjunto/ordem muda
        /// <summary>
        /// Ticks on the dispatcher of the creating thread, so Atualizar touches the controls on the
        /// thread that owns them.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// Only stores its arguments; nothing is fetched or shown until IniciarAsync runs.
        /// </summary>
        public CardsEventos(StackPanel container, string url, FontFamily fonte)
        {
            _container = container;
            _url = url;
            _fonte = fonte;
        }

        public async Task IniciarAsync()
        {
            // The list is fetched only here; if the fetch throws, the exception leaves
            // IniciarAsync before any timer exists.
            _eventos = ComChaves(await Ablaze.Eventos.BuscarAsync(_url));
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += (s, e) => Atualizar();
            _timer.Start();
            // Renders at once so the cards appear without waiting for the first tick.
            Atualizar();
        }

        // Atribui uma chave única por evento (o nome pode se repetir em vários horários).
        private static List<EventoNaTela> ComChaves(List<EventoAgendado> eventos)
        {
            var itens = new List<EventoNaTela>();
            // Every key issued so far; HashSet.Add returns false for a key that is already taken.
            var usadas = new HashSet<string>();

            foreach (var ev in eventos)
            {
                // A null name is treated as "", so several nameless events get the keys "", "#2",
                // "#3".
                var basica = ev.Nome ?? "";
                var chave = basica;

                // Tries the bare name, then name#2, name#3, and so on. For the names "A#2", "A",
                // "A", the keys come out as "A#2", "A" and "A#3", because "A#2" is already taken.
                for (int n = 2; !usadas.Add(chave); n++)
                    chave = basica + "#" + n;

                itens.Add(new EventoNaTela { Evento = ev, Chave = chave });
            }

            return itens;
        }

        private void Atualizar()
        {
            // One timestamp for all events, so every countdown in the same tick is measured from
            // the same instant.
            var agora = DateTime.Now;

            // Eventos com próximo horário, ordenados pelo mais próximo.
            var posicoes = new List<Posicao>();
            foreach (var it in _eventos)
            {
                var fim = Ablaze.Eventos.ProximoHorario(it.Evento, agora);
                // Events with no next occurrence get no card at all.
                if (fim == null) continue;

                // A time already passed is clamped to 0, and the int cast truncates, so 4.7
                // seconds left shows as 00:04.
                int segundos = (int)Math.Max(0, (fim.Value - agora).TotalSeconds);
                posicoes.Add(new Posicao
                {
                    Item = it,
                    Segundos = segundos,
                    Urgente = segundos <= SegundosUrgente
                });
            }
            // OrderBy is stable, so events with equal countdowns keep their fetch order and the
            // signature does not flip between ticks.
            posicoes = posicoes.OrderBy(p => p.Segundos).ToList();

            // One line per event, the key plus "|" or "|!", e.g. "Boss|!\nMarket|". Plain seconds
            // are left out, so the signature changes only when the set, the order or the urgency
            // changes.
            var arranjo = string.Join("\n", posicoes.Select(p => p.Item.Chave + (p.Urgente ? "|!" : "|")));

            // Mesmo conjunto / ordem / urgência → só atualiza os textos do timer,
            // preservando a animação de pulso dos cards urgentes.
            if (arranjo != _arranjo)
            {
                _arranjo = arranjo;
                // Discards the old borders along with their pulse animations; urgent cards start a
                // fresh pulse on every rebuild.
                _container.Children.Clear();
                _cards.Clear();

                foreach (var p in posicoes)
                {
                    var card = CriarCardEvento(p.Item.Evento.Nome, p.Segundos, p.Urgente);
                    // Keyed by the unique Chave, so two events with the same name each keep their
                    // own card.
                    _cards[p.Item.Chave] = card;
                    _container.Children.Add(card.Borda);
                }
            }
            else
            {
                // An equal signature means every key here was stored at the last rebuild, so the
                // indexer cannot miss.
                foreach (var p in posicoes)
                    _cards[p.Item.Chave].Tempo.Text = FormatRemainingTime(p.Segundos);
            }
        }

        // ================================================================
        //  CARD INDIVIDUAL — tema dark gold
        // ================================================================
        private Card CriarCardEvento(string nome, int diffSeconds, bool isUrgent)
        {
            // Translucent fills: urgent cards use alpha 40 red, normal cards alpha 18 amber over
            // whatever lies behind the panel.
            var bgColor = isUrgent
                ? Color.FromArgb(40, 255, 50, 50)
                : Color.FromArgb(18, 240, 160, 80);

            var borderColor = isUrgent
                ? Color.FromArgb(180, 220, 60, 60)
                : Color.FromArgb(80, 200, 112, 48);

            var accentColor = isUrgent ? UrgentColor : GoldDark;

            // Background here is replaced by an animated brush in AnimarPulso when the card is
            // urgent.
            var card = new Border
            {
                Background = new SolidColorBrush(bgColor),
                BorderBrush = new SolidColorBrush(borderColor),
                BorderThickness = new Thickness(1, 0, 0, 0),   // só borda esquerda colorida
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(0),
                CornerRadius = new CornerRadius(0, 2, 2, 0)
            };

            // Linha de cor vertical à esquerda (barra de destaque)
            var accentBar = new Border
            {
                Width = 3,
                Background = new SolidColorBrush(accentColor),
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // Only urgent cards get the glow; ShadowDepth 0 spreads it evenly around the 3-px bar.
            if (isUrgent)
            {
                accentBar.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = UrgentGlow,
                    ShadowDepth = 0,
                    BlurRadius = 8,
                    Opacity = 0.9
                };
            }

            // Conteúdo
            var grid = new Grid();
            // Columns are 3-px accent bar, name filling the remaining width, then the timer sized
            // to its content; an urgent card inserts a badge column later.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Grid.SetColumn(accentBar, 0);
            grid.Children.Add(accentBar);

            // Nome do evento
            var nameTb = new TextBlock
            {
                Text = nome,
                FontFamily = _fonte,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(
                    isUrgent
                        ? Color.FromArgb(255, 255, 180, 180)
                        : Color.FromArgb(255, 232, 192, 128)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 7, 8, 7)
            };
            Grid.SetColumn(nameTb, 1);
            grid.Children.Add(nameTb);

            // Timer (caixa escura à direita)
            var timerBox = new Border
            {
                Background = new SolidColorBrush(
                    isUrgent
                        ? Color.FromArgb(60, 220, 60, 60)
                        : Color.FromArgb(40, 180, 80, 20)),
                BorderBrush = new SolidColorBrush(
                    isUrgent
                        ? Color.FromArgb(120, 220, 80, 80)
                        : Color.FromArgb(80, 200, 112, 48)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(10, 4, 10, 4),
                Margin = new Thickness(0, 6, 10, 6),
                VerticalAlignment = VerticalAlignment.Center
            };

            // Returned inside Card so later ticks can change only this text without rebuilding the
            // card.
            var timerTb = new TextBlock
            {
                Text = FormatRemainingTime(diffSeconds),
                FontFamily = _fonte,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(
                    isUrgent
                        ? Color.FromArgb(255, 255, 120, 120)
                        : Color.FromArgb(255, 200, 160, 80)),
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                MinWidth = 72
            };
            timerBox.Child = timerTb;

            Grid.SetColumn(timerBox, 2);
            grid.Children.Add(timerBox);

            // Badge "!" à esquerda do timer
            if (isUrgent)
            {
                var badgeTb = new TextBlock
                {
                    Text = "!",
                    FontFamily = _fonte,
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(UrgentColor),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 4, 0)
                };

                // Usar coluna extra para o badge
                var badgeCol = new ColumnDefinition { Width = GridLength.Auto };
                // Inserting at index 2 pushes the timer's column to index 3, so timerBox has to be
                // moved; otherwise it would share the badge's column.
                grid.ColumnDefinitions.Insert(2, badgeCol);
                Grid.SetColumn(timerBox, 3);

                Grid.SetColumn(badgeTb, 2);
                grid.Children.Add(badgeTb);

                // Animação de pulso para card urgente
                AnimarPulso(card, bgColor);
            }

            card.Child = grid;
            // Borda goes into the panel and Tempo is the TextBlock that Atualizar rewrites each
            // second.
            return new Card { Borda = card, Tempo = timerTb };
        }

        // Pulso sutil na cor de fundo do card urgente
        private static void AnimarPulso(Border card, Color baseBg)
        {
            // Goes from the card's base color to alpha 70 red in 0.7 s and back, so one full pulse
            // lasts 1.4 s, repeated until the card is discarded.
            var animacao = new System.Windows.Media.Animation.ColorAnimation
            {
                From = baseBg,
                To = Color.FromArgb(70, 255, 60, 60),
                Duration = TimeSpan.FromSeconds(0.7),
                AutoReverse = true,
                RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever,
                EasingFunction = new System.Windows.Media.Animation.SineEase
                {
                    EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut
                }
            };

            var brush = new System.Windows.Media.SolidColorBrush(baseBg);
            card.Background = brush;
            // The animation runs on a new brush set as the card background, which replaces the
            // brush built in CriarCardEvento.
            brush.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, animacao);
        }

        /// <summary>
        /// Examples: 90061 s gives "1d 01h" (seconds dropped), 3725 gives "01:02:05", 125 gives
        /// "02:05" and 0 gives "00:00".
        /// </summary>
        private static string FormatRemainingTime(int seconds)
        {
            int days    = seconds / 86400;
            int hours   = (seconds % 86400) / 3600;
            int minutes = (seconds % 3600) / 60;
            int secs    = seconds % 60;

            if (days >= 1)
                return $"{days}d {hours:D2}h";
            if (seconds >= 3600)
                return $"{hours:D2}:{minutes:D2}:{secs:D2}";
            return $"{minutes:D2}:{secs:D2}";
        }

        /// <summary>
        /// Pairs a fetched event with its unique key, which stays the same for the life of the
        /// list.
        /// </summary>
        private sealed class EventoNaTela
        {
            public EventoAgendado Evento;
            public string Chave;
        }

        /// <summary>
        /// A snapshot of one event in one tick: whole seconds remaining and whether that is within
        /// the urgent threshold.
        /// </summary>
        private sealed class Posicao
        {
            public EventoNaTela Item;
            public int Segundos;
            public bool Urgente;
        }

        /// <summary>
        /// Keeps the parts of a card that Atualizar needs after it is built.
        /// </summary>
        private sealed class Card
        {
            public Border Borda;
            public TextBlock Tempo;
        }
    }
}
