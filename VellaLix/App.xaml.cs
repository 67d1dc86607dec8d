using System.Windows;

namespace VellaLix
{
    /// <summary>
    /// Lógica interna para App.xaml
    /// </summary>
    public partial class App : Application
    {
    }

}
