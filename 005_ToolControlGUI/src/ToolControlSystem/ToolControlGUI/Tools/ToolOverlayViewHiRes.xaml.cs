/*
 * Code-behind whose constructor only loads the XAML layout; all behaviour comes from the markup
 * and the data context it receives.
 */
using System.Windows;
using System.Windows.Controls;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControl.Database;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Tools {
    /// <summary>
    /// Interaction logic for ToolOverlayViewHiRes.xaml
    /// </summary>
    public partial class ToolOverlayViewHiRes : UserControl {
        public ToolOverlayViewHiRes() {
            InitializeComponent();
        }
    }
}
