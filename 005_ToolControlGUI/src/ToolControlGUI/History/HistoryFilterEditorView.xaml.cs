using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Markup;

namespace ToolControlGUI.History {
   /// <summary>
   /// Interaction logic for HistoryFilterEditorView.xaml
   /// </summary>
   public class HistoryFilterEditorView : UserControl, IComponentConnector {
      private bool _contentLoaded;
      public HistoryFilterEditorView() {
         this.InitializeComponent();
      }
      [DebuggerNonUserCode]
      [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
      public void InitializeComponent() {
         if (this._contentLoaded) {
            return;
         }
         this._contentLoaded = true;
         System.Uri resourceLocater = new System.Uri("/ToolControlGUI;component/history/historyfiltereditorview.xaml", System.UriKind.Relative);
         System.Windows.Application.LoadComponent(this, resourceLocater);
      }
      [DebuggerNonUserCode]
      [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
      [EditorBrowsable(EditorBrowsableState.Never)]
      void IComponentConnector.Connect(int connectionId, object target) {
         this._contentLoaded = true;
      }
   }
}
