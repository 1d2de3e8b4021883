/*
 * Code-behind for the bin navigation control; it adds no logic beyond loading the XAML layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Common;
using ToolControlSystem;
using static ToolControlDevice.Hardware.RotaryTambour.Operations.BinFetcher;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// Interaction logic for BinNavigationView.xaml
    /// </summary>
    public partial class BinNavigationView : UserControl
    {
        public BinNavigationView()
        {
            InitializeComponent();
        }
    }
}
