using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace VellaLix
{

    /// <summary>
    /// Builds the event list once, then rebuilds every card in the given panel each second; all
    /// members touch WPF objects and must run on the UI thread.
    /// </summary>
    public class EventosManager
    {
        private DispatcherTimer? timer;
        private readonly StackPanel container;
        private readonly string url;
        /// <summary>
        /// Starts empty so a failed download leaves zero cards instead of a null list.
        /// </summary>
        private List<EventoSimplificado> eventos = new();

        // ─── Fontes e cores do tema Archangel ───
        private static readonly FontFamily FontCinzel = new FontFamily(new Uri("pack://application:,,,/"), "/Resources/Fonts/#Cinzel");
        private static readonly FontFamily FontRajdhani = new FontFamily(new Uri("pack://application:,,,/"), "/Resources/Fonts/#Rajdhani");
        private static readonly Color GoldPrimary = (Color)ColorConverter.ConvertFromString("#F0A050");
        private static readonly Color GoldDark = (Color)ColorConverter.ConvertFromString("#C87030");
        private static readonly Color UrgentColor = (Color)ColorConverter.ConvertFromString("#FF4444");
        private static readonly Color UrgentGlow = (Color)ColorConverter.ConvertFromString("#FF2222");

        public EventosManager(StackPanel container, string jsonUrl)
        {
            this.container = container;
            url = jsonUrl;
        }

        /// <summary>
        /// Carrega eventos do servidor e inicia o timer de atualização.
        /// Deve ser chamado SEMPRE na UI thread.
        /// </summary>
        public async Task InicializarAsync()
        {
            // Awaited before the timer starts, so the first tick already sees the downloaded list;
            // nothing reloads it afterwards.
            await CarregarEventos();

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (s, e) => AtualizarTimers();
            timer.Start();
            // The timer's first tick comes only after one second, so this call fills the panel
            // right away.
            AtualizarTimers(); // primeira atualização imediata
        }

        private async Task CarregarEventos()
        {
            try
            {
                // A new client per call is acceptable here because the list is fetched only once.
                using var client = new HttpClient();
                var response = await client.GetAsync(url);
                // A non-success status keeps the previous list, which is empty on the first load.
                if (!response.IsSuccessStatusCode) return;

                var content = await response.Content.ReadAsStringAsync();
                var brutos = JsonConvert.DeserializeObject<List<EventoBruto>>(content);

                // The list is replaced only after a successful response; an event whose schedule
                // fails to parse is skipped and the others stay.
                eventos = new List<EventoSimplificado>();
                foreach (var ev in brutos!)
                {
                    if (ev.Ativo != 1) continue;
                    try
                    {
                        // Schedule is itself a JSON string and is parsed a second time; only its
                        // Schedule field is kept, empty when missing.
                        var conf = JsonConvert.DeserializeObject<EventoInterno>(ev.Schedule)!;
                        eventos.Add(new EventoSimplificado
                        {
                            Nome = ev.Nome,
                            Schedule = conf.Schedule ?? new Dictionary<int, List<string>>()
                        });
                    }
                    catch { /* Evento inválido: ignora só este */ }
                }
            }
            catch { /* Falha silenciosa */ }
        }

        /// <summary>
        /// Atualiza todos os cards (cria ou atualiza).
        /// Deve ser chamado SEMPRE na UI thread.
        /// </summary>
        private void AtualizarTimers()
        {
            // Recria todos os cards a cada tick (simples e seguro)
            container.Children.Clear();

            // Events with no time at all in their schedule give a null next time and are dropped
            // from the panel.
            var eventosOrdenados = eventos
                .Select(ev => new { Evento = ev, Next = GetNextEventTime(ev.Schedule) })
                .Where(x => x.Next != null)
                .Select(x => new
                {
                    x.Evento,
                    x.Next,
                    DiffSeconds = (int)Math.Max(0, (x.Next!.Value - DateTime.Now).TotalSeconds)
                })
                .OrderBy(x => x.DiffSeconds);  // coerência: menor tempo primeiro

            foreach (var item in eventosOrdenados)
            {
                // 300 seconds is five minutes; exactly 5:00 remaining already counts as urgent.
                var isUrgent = item.DiffSeconds <= 300;
                var card = CriarCardEvento(item.Evento.Nome, item.DiffSeconds, isUrgent);
                container.Children.Add(card);
            }
        }

        /// <summary>
        /// Cria um card (Border) tematizado para o evento.
        /// </summary>
        private Border CriarCardEvento(string nome, int diffSeconds, bool isUrgent)
        {
            // ─── Card (container externo) ───
            var bgColor = isUrgent
                ? Color.FromArgb(40, 255, 50, 50)
                : Color.FromArgb(18, 240, 160, 80);

            // In both states only the left one-pixel edge of the border is drawn.
            var borderColor = isUrgent
                ? Color.FromArgb(180, 220, 60, 60)
                : Color.FromArgb(80, 200, 112, 48);

            var accentColor = isUrgent ? UrgentColor : GoldDark;

            var card = new Border
            {
                Background = new SolidColorBrush(bgColor),
                BorderBrush = new SolidColorBrush(borderColor),
                BorderThickness = new Thickness(1, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 5),
                Padding = new Thickness(0),
                CornerRadius = new CornerRadius(0, 2, 2, 0)
            };

            // ─── Barra lateral colorida (left accent bar) ───
            var accentBar = new Border
            {
                Width = 3,
                Background = new SolidColorBrush(accentColor),
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // The glow is added only to urgent cards so that normal cards stay flat.
            if (isUrgent)
            {
                accentBar.Effect = new DropShadowEffect
                {
                    Color = UrgentGlow,
                    ShadowDepth = 0,
                    BlurRadius = 8,
                    Opacity = 0.9
                };
            }

            var grid = new Grid();
            // The width of 3 matches the accent bar, so the name column begins right after it.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Grid.SetColumn(accentBar, 0);
            grid.Children.Add(accentBar);

            // ─── Nome do evento ───
            var nameText = new TextBlock
            {
                Text = nome,
                FontFamily = FontRajdhani,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(isUrgent
                    ? Color.FromArgb(255, 255, 180, 180)
                    : Color.FromArgb(255, 232, 192, 128)), // #E8C080
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 7, 8, 7)
            };

            Grid.SetColumn(nameText, 1);
            grid.Children.Add(nameText);

            // ─── Timer (caixa com background) ───
            var timerBox = new Border
            {
                Background = new SolidColorBrush(isUrgent
                    ? Color.FromArgb(60, 220, 60, 60)
                    : Color.FromArgb(40, 180, 80, 20)),
                BorderBrush = new SolidColorBrush(isUrgent
                    ? Color.FromArgb(120, 220, 80, 80)
                    : Color.FromArgb(80, 200, 112, 48)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(10, 4, 10, 4),
                Margin = new Thickness(0, 6, 10, 6),
                VerticalAlignment = VerticalAlignment.Center
            };

            var timerText = new TextBlock
            {
                Text = FormatRemainingTime(diffSeconds),
                FontFamily = FontRajdhani,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(isUrgent
                    ? Color.FromArgb(255, 255, 120, 120)
                    : Color.FromArgb(255, 200, 160, 80)), // #C8A050
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                MinWidth = 72
            };

            timerBox.Child = timerText;

            Grid.SetColumn(timerBox, 2);
            grid.Children.Add(timerBox);

            // ─── Indicador de urgência (label) ───
            if (isUrgent)
            {
                var urgentLabel = new TextBlock
                {
                    Text = "!",
                    FontFamily = FontCinzel,
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(UrgentColor),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 4, 0)
                };

                // Move a caixa do timer para a coluna 3 (extra) e coloca o "!" na 2
                var urgentColDef = new ColumnDefinition { Width = GridLength.Auto };
                // The extra column is inserted before the timer column, so the timer moves to
                // index 3 and the "!" sits between the name and the timer.
                grid.ColumnDefinitions.Insert(2, urgentColDef);

                Grid.SetColumn(timerBox, 3);
                Grid.SetColumn(urgentLabel, 2);

                grid.Children.Add(urgentLabel);

                // Animação de pulso no fundo do card
                AnimarPulso(card, bgColor);
            }

            // The grid is attached last, after the urgent branch may have changed its columns.
            card.Child = grid;

            return card;
        }

        /// <summary>
        /// Anima o background do card em loop (pulse de urgência).
        /// </summary>
        private void AnimarPulso(Border card, Color baseBg)
        {
            // Cria uma animação de cor de fundo com um novo brush
            var anim = new ColorAnimation
            {
                From = baseBg,
                To = Color.FromArgb(70, 255, 60, 60),
                Duration = TimeSpan.FromSeconds(0.7),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };

            // A new brush is needed because the one set in the card's initializer could be shared
            // or frozen; the animation runs on this separate brush.
            var brush = new SolidColorBrush(baseBg);
            card.Background = brush;
            // The animation lasts as long as the card, and the card is thrown away on the next
            // tick, so the pulse restarts each second.
            brush.BeginAnimation(SolidColorBrush.ColorProperty, anim);
        }

        /// <summary>
        /// Retorna o próximo DateTime de ocorrência de um evento baseado no schedule.
        /// </summary>
        private DateTime? GetNextEventTime(Dictionary<int, List<string>> schedule)
        {
            // Uses local time, so the weekday keys and the "HH:mm" strings are read as the user's
            // local time.
            DateTime now = DateTime.Now;
            DateTime? next = null;

            foreach (var kv in schedule)
            {
                // The key uses DayOfWeek numbering: 0 is Sunday and 6 is Saturday.
                int day = kv.Key;
                foreach (var timeStr in kv.Value)
                {
                    var parts = timeStr.Split(':');
                    // Expects "H:mm"; a string without a colon or with non-numeric parts throws,
                    // and that exception is not caught in this method.
                    int hour = int.Parse(parts[0]);
                    int minute = int.Parse(parts[1]);

                    var candidate = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
                    // Example: the key 1 (Monday) on a Thursday (4) gives (1-4+7)%7 = 4 days
                    // ahead.
                    int diffDays = (day - (int)now.DayOfWeek + 7) % 7;
                    candidate = candidate.AddDays(diffDays);

                    // A slot earlier today (diffDays 0) has already passed, so it moves to next
                    // week; the result is always within the next 7 days.
                    if (candidate < now)
                        candidate = candidate.AddDays(7);

                    if (next == null || candidate < next)
                        next = candidate;
                }
            }

            return next;
        }

        /// <summary>
        /// Formata o tempo restante no padrão "Xd HHh", HH:MM:SS ou MM:SS.
        /// </summary>
        private string FormatRemainingTime(int seconds)
        {
            // Whole days: 90061 s gives 1 day and a remainder of 3661 s, shown as "1d 01h".
            int day = seconds / (60 * 60 * 24);
            int remainder = seconds % (60 * 60 * 24);
            int hour = remainder / 3600;
            int minute = (remainder % 3600) / 60;
            int second = remainder % 60;

            // Example: 3600 s gives "01:00:00", 3599 s gives "59:59", and 86400 s gives "1d 00h".
            if (day >= 1)
                return $"{day}d {hour:D2}h";
            else if (seconds >= 3600)
                return $"{hour:D2}:{minute:D2}:{second:D2}";
            else
                return $"{minute:D2}:{second:D2}";
        }
    }
}
