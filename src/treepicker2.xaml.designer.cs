namespace Ellemex.Framework.Picker {
    /// <summary>
    /// TreePicker
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public partial class TreePicker : Ellemex.Framework.UXLibrary.Controls.ToolWindow, System.Windows.Markup.IComponentConnector {
        internal System.Windows.Controls.Grid layoutRoot;
        
        internal System.Windows.Controls.ListBox FolderTree;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Elterix.Picker;component/treepicker2.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\treepicker2.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.layoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.FolderTree = ((System.Windows.Controls.ListBox)(target));
            
            #line 17 "..\..\treepicker2.xaml"
            this.FolderTree.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.fileSystemTree_MouseDoubleClick);
            
            #line default
            #line hidden
            
            #line 20 "..\..\treepicker2.xaml"
            this.FolderTree.AddHandler(System.Windows.Input.Keyboard.KeyDownEvent, new System.Windows.Input.KeyEventHandler(this.FolderTree_KeyDown));
            
            #line default
            #line hidden
            
            #line 24 "..\..\treepicker2.xaml"
            this.FolderTree.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.FolderTree_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 53 "..\..\treepicker2.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnNewFolderBtn);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 80 "..\..\treepicker2.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOkBtn);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 83 "..\..\treepicker2.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCancelBtn);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
