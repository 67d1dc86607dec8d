/*
 * Code-behind that only loads the control's XAML content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace VellaLix
{
    public partial class LogoVellaLix : UserControl
    {
        public LogoVellaLix()
        {
            InitializeComponent();
        }
    }
}
