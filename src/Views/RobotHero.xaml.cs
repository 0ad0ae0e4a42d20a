/*
 * Constructs a RobotBase-derived view whose only own work is loading its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MasterCleaner.Views
{
    public partial class RobotHero : RobotBase
    {
        public RobotHero()
        {
            InitializeComponent();
        }
    }
}
